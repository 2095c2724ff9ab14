using System;
using System.ComponentModel;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace KnockSettings
{
	public partial class KnockSettings
	{
		private bool hasChanges = false;
		private bool hasSubjectChanges = false;
		private bool hasSecretChanges = false;
		private EventHandlerSet eventSet = new EventHandlerSet();
		private static readonly object SavedEventKey = new object();
		private int expireDays;
		private string myDataPath;
		private EmailConfiguration accountManager;

		private OleDbConnection myConnection;
		private OleDbDataAdapter mySettingsAdapter;
		private KnockUtilities.mySettingsDataSet mySettingsDataSet1;
		private MainMenu mainMenu;
		private TabControl tabControl;
		private TextBox userNameTextBox, passwordTextBox, popTextBox, smtpTextBox, emailTextBox, mySecretBox, responseSubjectText,
			illegalCharsBox, dnsServer1Box, dnsServer2Box, localIpAddressBox;
		private CheckBox loginRequired, sendUserResponseCheck, sendKnockResponseCheck, secretCheck, deleteInactiveSpammersCheck,
			useAutoSpamKillerCheck, enablePhraseFilterCheck, useSmartHostCheck, logPopCheck, logSmtpCheck, useQuickControlCheck,
			quickHealCheck, rDisplayAll, rDisplayAccept, rDisplayPending, rDisplayDenied, rDisplayNewPending, rDisplayAllNew;
		private RadioButton invisibleRadio, stealthRadio, standardRadio;
		private NumericUpDown pendingDaysUD, deniedDaysUD, secretDaysUD, popPortUD, smtpPortUD, spamThresholdUD, nonSpamBiasUD,
			pTokenLimitUD, groupSizeUD, maxMessageSizeUD, quickDisplayTimeUD, clickDisplayTimeUD, restartServerDelayUD,
			shutDownIntervalUD, maxPopThreadsUD, maxSmtpThreadsUD, loggingMaxLinesUD, loggingDefaultLinesUD;
		private Button saveButton, exitButton, resetButton, accountsButton, registrationButton, loginDefault;

		public KnockSettings()
		{
			// The data folder, ending with a separator, is set by the installer.
			RegistryKey myKey = Registry.LocalMachine.OpenSubKey("Software\\Caldenor Networks\\myDataPath");
			myDataPath = (string)myKey.GetValue("DataPath");
			myKey.Close();
			InitializeComponent();
		}

		/// <summary>
		/// Nothing on this window edits subject phrases or secrets, so these flags stay false.
		/// </summary>
		void saveSubjectPhrases()
		{
		}

		void saveSecrets()
		{
		}

		private void InitializeComponent()
		{
			myConnection = new OleDbConnection();
			myConnection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+myDataPath+"knockitV2.mdb";
			mySettingsAdapter = new OleDbDataAdapter(new OleDbCommand("SELECT * FROM settings",myConnection));
			mySettingsAdapter.TableMappings.Add("Table","settings");
			new OleDbCommandBuilder(mySettingsAdapter);
			mySettingsDataSet1 = new KnockUtilities.mySettingsDataSet();

			tabControl = new TabControl();
			tabControl.SetBounds(6,6,454,390);
			TabPage page = newPage("Mail Account");
			emailTextBox = newTextBox(page,"Email address:",10,new EventHandler(emailTextBox_TextChanged));
			popTextBox = newTextBox(page,"POP3 server:",36,new EventHandler(popTextBox_TextChanged));
			smtpTextBox = newTextBox(page,"SMTP server:",62,new EventHandler(smtpTextBox_TextChanged));
			popPortUD = newUpDown(page,"POP3 port:",10,90,1,65535,new EventHandler(popPortUD_ValueChanged));
			smtpPortUD = newUpDown(page,"SMTP port:",226,90,1,65535,new EventHandler(smtpPortUD_ValueChanged));
			loginRequired = newCheck(page,"SMTP server requires a login",10,124,new EventHandler(loginRequired_CheckedChanged));
			loginDefault = newButton(page,"&No Login",336,122,new EventHandler(loginDefault_Click));
			userNameTextBox = newTextBox(page,"User name:",152,new EventHandler(userNameTextBox_TextChanged));
			passwordTextBox = newTextBox(page,"Password:",178,new EventHandler(passwordTextBox_TextChanged));
			passwordTextBox.PasswordChar = '*';
			useSmartHostCheck = newCheck(page,"Send mail through a smart host",10,212,new EventHandler(useSmartHostCheck_CheckedChanged));

			page = newPage("Responses");
			GroupBox modeBox = new GroupBox();
			modeBox.Text = "Response mode";
			modeBox.SetBounds(10,4,426,50);
			page.Controls.Add(modeBox);
			invisibleRadio = newRadio(modeBox,"Invisible",10,new EventHandler(invisibleRadio_CheckedChanged));
			stealthRadio = newRadio(modeBox,"Stealth",150,new EventHandler(stealthRadio_CheckedChanged));
			standardRadio = newRadio(modeBox,"Standard",290,null);
			sendUserResponseCheck = newCheck(page,"Reply that the message was received",10,62,new EventHandler(sendUserResponseCheck_CheckedChanged));
			sendKnockResponseCheck = newCheck(page,"Add the tag line to replies",10,86,new EventHandler(sendKnockResponseCheck_CheckedChanged));
			responseSubjectText = newTextBox(page,"Reply subject:",112,null);
			pendingDaysUD = newUpDown(page,"Pending days:",10,142,1,1000,new EventHandler(pendingDaysUD_ValueChanged));
			pendingDaysUD.Leave += new EventHandler(pendingDays_Leave);
			deniedDaysUD = newUpDown(page,"Denied days:",226,142,1,1000,new EventHandler(deniedDays_ValueChanged));
			deleteInactiveSpammersCheck = newCheck(page,"Delete inactive denied senders",10,172,new EventHandler(deleteInactiveSpammersCheck_CheckedChanged));
			secretCheck = newCheck(page,"Accept the secret in a subject",10,198,new EventHandler(secretCheck_CheckedChanged));
			mySecretBox = newTextBox(page,"Secret:",224,new EventHandler(mySecret_TextChanged));
			secretDaysUD = newUpDown(page,"Secret days:",10,254,1,1000,null);

			page = newPage("Spam Filter");
			useAutoSpamKillerCheck = newCheck(page,"Use the automatic spam killer",10,10,new EventHandler(useSpamKillerCheck_CheckedChanged));
			enablePhraseFilterCheck = newCheck(page,"Use the phrase filter",10,36,null);
			spamThresholdUD = newUpDown(page,"Threshold (/1000):",10,66,0,1000,new EventHandler(spamThresholdUD_ValueChanged));
			nonSpamBiasUD = newUpDown(page,"Non-spam bias (/1000):",226,66,0,1000,new EventHandler(nonSpamBiasUD_ValueChanged));
			pTokenLimitUD = newUpDown(page,"Token limit:",10,94,1,1000,new EventHandler(pTokenLimitUD_ValueChanged));
			groupSizeUD = newUpDown(page,"Group size:",226,94,1,1000,null);
			maxMessageSizeUD = newUpDown(page,"Max message (KB):",10,122,1,1000000,null);
			illegalCharsBox = newTextBox(page,"Illegal characters:",152,null);

			page = newPage("Server");
			dnsServer1Box = newTextBox(page,"DNS server 1:",10,null);
			dnsServer2Box = newTextBox(page,"DNS server 2:",36,null);
			localIpAddressBox = newTextBox(page,"Local IP address:",62,null);
			restartServerDelayUD = newUpDown(page,"Restart delay (s):",10,92,0,3600,null);
			shutDownIntervalUD = newUpDown(page,"Shutdown (min):",226,92,0,1440,null);
			maxPopThreadsUD = newUpDown(page,"POP3 threads:",10,120,1,100,null);
			maxSmtpThreadsUD = newUpDown(page,"SMTP threads:",226,120,1,100,null);
			quickHealCheck = newCheck(page,"Quick heal",10,150,null);

			page = newPage("Display");
			GroupBox displayBox = new GroupBox();
			displayBox.Text = "Show these senders";
			displayBox.SetBounds(10,4,426,92);
			page.Controls.Add(displayBox);
			rDisplayAll = newCheck(displayBox,"All",10,18,new EventHandler(rDisplayAll_CheckedChanged));
			rDisplayAccept = newCheck(displayBox,"Accepted",10,42,new EventHandler(rDisplayAccept_CheckedChanged));
			rDisplayPending = newCheck(displayBox,"Pending",150,42,new EventHandler(rDisplayPending_CheckedChanged));
			rDisplayDenied = newCheck(displayBox,"Denied",290,42,null);
			rDisplayDenied.Click += new EventHandler(rDisplayDenied_Click);
			rDisplayNewPending = newCheck(displayBox,"New pending",10,66,new EventHandler(rDisplayNewPending_CheckedChanged));
			rDisplayAllNew = newCheck(displayBox,"All new",150,66,new EventHandler(rDisplayAllNew_CheckedChanged));
			useQuickControlCheck = newCheck(page,"Use the quick control",10,104,new EventHandler(useQuickControlCheck_CheckedChanged));
			quickDisplayTimeUD = newUpDown(page,"Quick display (s):",10,130,1,3600,new EventHandler(quickDisplayTimeUD_ValueChanged));
			clickDisplayTimeUD = newUpDown(page,"Click display (s):",226,130,1,3600,new EventHandler(clickDisplayTimeUD_ValueChanged));
			logPopCheck = newCheck(page,"Log POP3",10,160,new EventHandler(logPopCheck_CheckedChanged));
			logSmtpCheck = newCheck(page,"Log SMTP",226,160,new EventHandler(logSmtpCheck_CheckedChanged));
			loggingMaxLinesUD = newUpDown(page,"Log max lines:",10,188,1,100000,new EventHandler(loggingMaxLinesUD_ValueChanged));
			loggingDefaultLinesUD = newUpDown(page,"Log shown lines:",226,188,1,100000,new EventHandler(loggingDefaultLinesUD_ValueChanged));

			saveButton = newButton(this,"&Save",6,402,new EventHandler(saveButton_Click));
			resetButton = newButton(this,"&Reset",96,402,new EventHandler(resetButton_Click));
			exitButton = newButton(this,"E&xit",186,402,new EventHandler(exitButton_Click));
			accountsButton = newButton(this,"&Accounts",276,402,new EventHandler(accountsButton_Click));
			registrationButton = newButton(this,"Re&gistration",366,402,new EventHandler(registrationButton_Click));
			mainMenu = new MainMenu(new MenuItem[]{
				new MenuItem("&Tools",new MenuItem[]{new MenuItem("&Utilities",new EventHandler(utilitesMenuItem_Click))}),
				new MenuItem("&Help",new MenuItem[]{
					new MenuItem("&Help",new EventHandler(helpMenuItem_Click)),
					new MenuItem("&Register",new EventHandler(register_Click)),
					new MenuItem("Enter Registration &Key",new EventHandler(enterRegistrationKey)),
					new MenuItem("&Web Site",new EventHandler(webSiteMenuItem_Click)),
					new MenuItem("&About",new EventHandler(aboutMenuItem_Click))})});

			Text = "Knock Settings";
			Size = new Size(474,520);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Menu = mainMenu;
			Controls.Add(tabControl);
			Load += new EventHandler(KnockSettings_Load);
			Closing += new CancelEventHandler(KnockSettings_Closing);
		}

		private TabPage newPage(string text)
		{
			TabPage page = new TabPage(text);
			tabControl.TabPages.Add(page);
			return page;
		}

		private void newLabel(Control parent, string text, int left, int top, int width)
		{
			Label label = new Label();
			label.Text = text;
			label.SetBounds(left,top+3,width,20);
			parent.Controls.Add(label);
		}

		private TextBox newTextBox(Control parent, string label, int top, EventHandler changed)
		{
			newLabel(parent,label,10,top,120);
			TextBox box = new TextBox();
			box.SetBounds(136,top,296,22);
			box.TextChanged += changed;
			parent.Controls.Add(box);
			return box;
		}

		private CheckBox newCheck(Control parent, string text, int left, int top, EventHandler changed)
		{
			CheckBox check = new CheckBox();
			check.Text = text;
			check.SetBounds(left,top,text.Length>12 ? 300 : 130,22);
			check.CheckedChanged += changed;
			parent.Controls.Add(check);
			return check;
		}

		private RadioButton newRadio(Control parent, string text, int left, EventHandler changed)
		{
			RadioButton radio = new RadioButton();
			radio.Text = text;
			radio.SetBounds(left,20,120,22);
			radio.CheckedChanged += changed;
			parent.Controls.Add(radio);
			return radio;
		}

		private NumericUpDown newUpDown(Control parent, string label, int left, int top, int minimum, int maximum, EventHandler changed)
		{
			newLabel(parent,label,left,top,136);
			NumericUpDown upDown = new NumericUpDown();
			upDown.Minimum = minimum;
			upDown.Maximum = maximum;
			upDown.SetBounds(left+138,top,68,22);
			upDown.ValueChanged += changed;
			parent.Controls.Add(upDown);
			return upDown;
		}

		private Button newButton(Control parent, string text, int left, int top, EventHandler click)
		{
			Button button = new Button();
			button.Text = text;
			button.SetBounds(left,top,84,28);
			button.Click += click;
			parent.Controls.Add(button);
			return button;
		}
	}
}
