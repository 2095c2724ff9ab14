using System;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace KnockUtilities
{
	public partial class utilities
	{
		private TextBox statusBox;
		private Label fileNameLabel;
		private Label browseLabel;
		private Button browseButton;
		private Button restoreButton;
		private Button repairButton;
		private Button checkFileNameButton;
		private Button exitButton;
		private MainMenu mainMenu;
		private MenuItem helpMenuItem;
		private OleDbConnection myRepairConnection;
		private OleDbConnection myTempConnection;
		private OleDbConnection myTargetConnection;
		private OleDbDataAdapter myTempAddressAdapter;
		private OleDbDataAdapter myTargetAddressAdapter;
		private OleDbDataAdapter myServersAdapter;
		private OleDbDataAdapter myTempServersAdapter;
		private OleDbDataAdapter mySecretsAdapter;
		private OleDbDataAdapter myTempSecretsAdapter;
		private OleDbDataAdapter mySettingsAdapter;
		private OleDbDataAdapter myTempSettingsAdapter;
		private OleDbDataAdapter myAdapter;
		private myRepairDataSet myTempAddressDataSet1;
		private myTempServersDataSet myServersDataSet1;
		private myTempSecretsDataSet mySecretsDataSet1;
		private mySettingsDataSet mySettingsDataSet1;
		private mySettingsDataSet myTempSettingsDataSet1;

		public utilities()
		{
			// The data folder, ending with a separator, is set by the installer.
			RegistryKey myKey = Registry.LocalMachine.OpenSubKey("Software\\Caldenor Networks\\myDataPath");
			myDataPath = (string)myKey.GetValue("DataPath");
			myKey.Close();
			InitializeComponent();
		}

		/// <summary>
		/// The temp adapters work on myTempConnection; the others read and write the live
		/// knockitV2.mdb through myRepairConnection and myTargetConnection.
		/// </summary>
		private void InitializeComponent()
		{
			myRepairConnection = new OleDbConnection();
			myTempConnection = new OleDbConnection();
			myTargetConnection = new OleDbConnection();
			myRepairConnection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+myDataPath+"knockitV2.mdb";
			myTargetConnection.ConnectionString = myRepairConnection.ConnectionString;
			myTempAddressAdapter = newAdapter("addressStatus",myTempConnection);
			myTargetAddressAdapter = newAdapter("addressStatus",myTargetConnection);
			myServersAdapter = newAdapter("serversTable",myRepairConnection);
			myTempServersAdapter = newAdapter("serversTable",myTempConnection);
			mySecretsAdapter = newAdapter("secretTable",myRepairConnection);
			myTempSecretsAdapter = newAdapter("secretTable",myTempConnection);
			mySettingsAdapter = newAdapter("settings",myTargetConnection);
			myTempSettingsAdapter = newAdapter("settings",myTempConnection);
			myTempAddressDataSet1 = new myRepairDataSet();
			myServersDataSet1 = new myTempServersDataSet();
			mySecretsDataSet1 = new myTempSecretsDataSet();
			mySettingsDataSet1 = new mySettingsDataSet();
			myTempSettingsDataSet1 = new mySettingsDataSet();

			statusBox = new TextBox();
			statusBox.Multiline = true;
			statusBox.ScrollBars = ScrollBars.Vertical;
			statusBox.ReadOnly = true;
			statusBox.SetBounds(12,12,416,150);
			browseLabel = new Label();
			browseLabel.Text = "Browse for a backup database to restore from";
			browseLabel.SetBounds(12,172,416,20);
			fileNameLabel = new Label();
			fileNameLabel.SetBounds(12,172,416,20);
			fileNameLabel.Visible = false;
			browseButton = newButton("&Browse",12,new EventHandler(browseButton_Click));
			restoreButton = newButton("&Restore",96,new EventHandler(restoreButton_Click));
			repairButton = newButton("Re&pair",180,new EventHandler(fixButton_Click));
			checkFileNameButton = newButton("&File Names",264,new EventHandler(checkFileNameButton_Click));
			exitButton = newButton("E&xit",348,new EventHandler(exitButton_Click));
			helpMenuItem = new MenuItem("&Help",new EventHandler(helpMenuItem_Click));
			mainMenu = new MainMenu(new MenuItem[]{helpMenuItem});

			Text = "Knock Utilities";
			ClientSize = new Size(440,240);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Menu = mainMenu;
			Controls.AddRange(new Control[]{statusBox,browseLabel,fileNameLabel,browseButton,restoreButton,repairButton,checkFileNameButton,exitButton});
			Load += new EventHandler(utilities_Load);
			Shown += new EventHandler(utilities_Shown);
		}

		private Button newButton(string text, int left, EventHandler click)
		{
			Button button = new Button();
			button.Text = text;
			button.SetBounds(left,200,80,28);
			button.Click += click;
			return button;
		}

		private OleDbDataAdapter newAdapter(string tableName, OleDbConnection connection)
		{
			OleDbDataAdapter adapter = new OleDbDataAdapter(new OleDbCommand("SELECT * FROM "+tableName,connection));
			adapter.TableMappings.Add("Table",tableName);
			new OleDbCommandBuilder(adapter);
			return adapter;
		}
	}
}
