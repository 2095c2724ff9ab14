/*
 * Lets the user view, edit and add mail accounts kept in the registry, one subkey per account. The
 * constructor builds the form and calls loadAccounts, which fills accounts and the list box in the
 * same order, so a list index is always also the index into accounts. Picking an entry copies that
 * account into the fields. Any later edit copies every field back and marks the account, and Save
 * writes only the marked accounts. Saving raises SavedEvent with command 1, and closing the window
 * raises it with command 0.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace KnockSettings
{
	/// <summary>
	/// The mail accounts window. Each account is a subkey of HKLM Software\Caldenor Networks\Accounts
	/// named by its subKeyName, with one value a field. An edited or new account is marked with
	/// modify, and Save writes only the marked ones.
	/// </summary>
	public class EmailConfiguration : System.Windows.Forms.Form
	{
		public delegate void EmailConfigurationEventHandler(object sender, EmailConfigurationEventArgs e);

		/// <summary>
		/// Command 1: the accounts were saved. Command 0: the window closed.
		/// </summary>
		public class EmailConfigurationEventArgs : EventArgs
		{
			/// <summary>
			/// This class only ever sends 1, after a save, or 0, once the window has closed.
			/// </summary>
			public int command;

			public EmailConfigurationEventArgs(int command)
			{
				this.command = command;
			}
		}

		/// <summary>
		/// Raised from saveButton_Click, which leaves the window open, and again from the Closed
		/// handler.
		/// </summary>
		public event EmailConfigurationEventHandler SavedEvent;

		private const string accountsKeyName = "Software\\Caldenor Networks\\Accounts";
		private ArrayList accounts = new ArrayList();
		/// <summary>
		/// The account shown in the fields, which field_Changed writes into; it stays null until a
		/// list entry is selected.
		/// </summary>
		private InternetAccount current;
		/// <summary>
		/// Set while code fills the fields or renames a list item, so the change events this raises
		/// are not taken as user edits.
		/// </summary>
		private bool loading;
		private ListBox accountList = new ListBox();
		private GroupBox accountBox = new GroupBox();
		private TextBox accountNameBox = new TextBox();
		private TextBox userNameBox = new TextBox();
		private TextBox emailAddressBox = new TextBox();
		private TextBox popServerBox = new TextBox();
		private TextBox smtpServerBox = new TextBox();
		private NumericUpDown popPortUD = new NumericUpDown();
		private NumericUpDown smtpPortUD = new NumericUpDown();
		private NumericUpDown timeOutUD = new NumericUpDown();
		private CheckBox defaultAddressCheck = new CheckBox();
		private Button newButton = new Button();
		private Button saveButton = new Button();
		private Button cancelButton = new Button();

		public EmailConfiguration()
		{
			Text = "Email Accounts";
			ClientSize = new Size(470,300);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			accountList.SetBounds(10,16,150,236);
			accountList.SelectedIndexChanged += new EventHandler(accountList_SelectedIndexChanged);
			accountBox.Text = "Account";
			accountBox.SetBounds(170,6,290,250);
			// Stays disabled until an account is selected, because field_Changed writes into
			// current.
			accountBox.Enabled = false;
			addField("Account name",accountNameBox,0);
			addField("User name",userNameBox,1);
			addField("Email address",emailAddressBox,2);
			addField("POP server",popServerBox,3);
			addField("SMTP server",smtpServerBox,4);
			addField("POP port",popPortUD,5);
			addField("SMTP port",smtpPortUD,6);
			addField("Time-out",timeOutUD,7);
			defaultAddressCheck.Text = "Default address";
			defaultAddressCheck.SetBounds(10,218,270,20);
			defaultAddressCheck.CheckedChanged += new EventHandler(field_Changed);
			accountBox.Controls.Add(defaultAddressCheck);
			newButton.Text = "&New";
			newButton.SetBounds(10,264,80,28);
			newButton.Click += new EventHandler(newButton_Click);
			saveButton.Text = "&Save";
			saveButton.SetBounds(290,264,80,28);
			saveButton.Click += new EventHandler(saveButton_Click);
			cancelButton.Text = "Cancel";
			cancelButton.SetBounds(380,264,80,28);
			cancelButton.Click += new EventHandler(cancelButton_Click);
			Controls.AddRange(new Control[]{accountList,accountBox,newButton,saveButton,cancelButton});
			Closed += new EventHandler(EmailConfiguration_Closed);
			loadAccounts();
		}

		/// <summary>
		/// Rows are 24 pixels apart, and each label sits 2 pixels below its box: row 3 puts the
		/// label at top 94 and the box at 92. Number boxes get a maximum of 65535 and keep the
		/// default minimum of 0, so the same range bounds both ports and the time-out.
		/// </summary>
		private void addField(string name, Control box, int row)
		{
			Label label = new Label();
			label.Text = name;
			label.SetBounds(10,22+row*24,100,20);
			box.SetBounds(110,20+row*24,170,20);
			if(box is NumericUpDown)
			{
				((NumericUpDown)box).Maximum = 65535;
				((NumericUpDown)box).ValueChanged += new EventHandler(field_Changed);
			}
			else
			{
				box.TextChanged += new EventHandler(field_Changed);
			}
			accountBox.Controls.Add(label);
			accountBox.Controls.Add(box);
		}

		private void loadAccounts()
		{
			RegistryKey myKey = Registry.LocalMachine.OpenSubKey(accountsKeyName);
			// With no Accounts key the list stays empty, and the fields stay disabled until New is
			// used.
			if(myKey == null)
			{
				return;
			}
			string[] names = myKey.GetSubKeyNames();
			// Array.Sort compares these names as text, not as numbers, so subkeys 1, 10 and 2 load
			// in that order.
			Array.Sort(names);
			foreach(string name in names)
			{
				RegistryKey accountKey = myKey.OpenSubKey(name);
				InternetAccount account = new InternetAccount();
				account.subKeyName = name;
				// Each read falls back to the field's value on a fresh InternetAccount, so a
				// missing registry value keeps that default.
				account.accountName = (string)accountKey.GetValue("accountName",account.accountName);
				account.userName = (string)accountKey.GetValue("userName",account.userName);
				account.emailAddress = (string)accountKey.GetValue("emailAddress",account.emailAddress);
				account.popServer = (string)accountKey.GetValue("popServer",account.popServer);
				account.smtpServer = (string)accountKey.GetValue("smtpServer",account.smtpServer);
				account.PopPort = Convert.ToInt32(accountKey.GetValue("popPort",account.PopPort));
				account.SmtpPort = Convert.ToInt32(accountKey.GetValue("smtpPort",account.SmtpPort));
				account.timeOut = Convert.ToInt32(accountKey.GetValue("timeOut",account.timeOut));
				// SetValue stores a bool as the text True or False, which Convert.ToBoolean reads
				// back.
				account.defaultAddress = Convert.ToBoolean(accountKey.GetValue("defaultAddress",account.defaultAddress));
				accountKey.Close();
				accounts.Add(account);
				accountList.Items.Add(account.accountName);
			}
			myKey.Close();
			if(accounts.Count > 0)
			{
				// Selecting the first entry runs accountList_SelectedIndexChanged, which fills the
				// fields and enables them.
				accountList.SelectedIndex = 0;
			}
		}

		private void accountList_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(loading || accountList.SelectedIndex < 0)
			{
				return;
			}
			current = (InternetAccount)accounts[accountList.SelectedIndex];
			// Without this flag, each assignment below would run field_Changed and mark the
			// account modified just for being viewed.
			loading = true;
			accountNameBox.Text = current.accountName;
			userNameBox.Text = current.userName;
			emailAddressBox.Text = current.emailAddress;
			popServerBox.Text = current.popServer;
			smtpServerBox.Text = current.smtpServer;
			// Setting Value throws if the stored number lies outside 0 to 65535.
			popPortUD.Value = current.PopPort;
			smtpPortUD.Value = current.SmtpPort;
			timeOutUD.Value = current.timeOut;
			defaultAddressCheck.Checked = current.defaultAddress;
			loading = false;
			accountBox.Enabled = true;
		}

		private void field_Changed(object sender, EventArgs e)
		{
			if(loading)
			{
				return;
			}
			// Every field is copied back, not just the one that changed, because any of the boxes
			// can raise this handler.
			current.accountName = accountNameBox.Text;
			current.userName = userNameBox.Text;
			current.emailAddress = emailAddressBox.Text;
			current.popServer = popServerBox.Text;
			current.smtpServer = smtpServerBox.Text;
			current.PopPort = (int)popPortUD.Value;
			current.SmtpPort = (int)smtpPortUD.Value;
			current.timeOut = (int)timeOutUD.Value;
			current.defaultAddress = defaultAddressCheck.Checked;
			// This flag alone decides whether Save writes the account.
			current.modify = true;
			// The list shows the account names, so a renamed account is renamed there too.
			loading = true;
			// The loading flag keeps any selection event raised by replacing the item from
			// reloading the fields in the middle of an edit.
			accountList.Items[accountList.SelectedIndex] = current.accountName;
			loading = false;
		}

		private void newButton_Click(object sender, EventArgs e)
		{
			// A new account takes the first number not yet used as a subkey name.
			InternetAccount account = new InternetAccount();
			int number = 1;
			for(int i = 0; i < accounts.Count; i++)
			{
				if(((InternetAccount)accounts[i]).subKeyName == number.ToString())
				{
					number++;
					// Setting i to -1, which becomes 0 after the increment, restarts the scan
					// after each hit, so the result is the smallest unused number. With subkeys 1
					// and 3, the scan finds 1, tries 2 from the start, matches nothing, and names
					// the new account 2.
					i = -1;
				}
			}
			account.subKeyName = number.ToString();
			// The account is marked at once, so Save writes it even if none of its fields are
			// touched.
			account.modify = true;
			accounts.Add(account);
			// Add returns the new item's index, and selecting that index loads the new account
			// into the fields.
			accountList.SelectedIndex = accountList.Items.Add(account.accountName);
		}

		private void saveButton_Click(object sender, EventArgs e)
		{
			// CreateSubKey opens the key for writing, and creates it on a first save.
			RegistryKey myKey = Registry.LocalMachine.CreateSubKey(accountsKeyName);
			foreach(InternetAccount account in accounts)
			{
				// Unmarked accounts are left as they stand in the registry, so values changed
				// there elsewhere survive; no subkey is ever deleted here.
				if(account.modify)
				{
					RegistryKey accountKey = myKey.CreateSubKey(account.subKeyName);
					accountKey.SetValue("accountName",account.accountName);
					accountKey.SetValue("userName",account.userName);
					accountKey.SetValue("emailAddress",account.emailAddress);
					accountKey.SetValue("popServer",account.popServer);
					accountKey.SetValue("smtpServer",account.smtpServer);
					accountKey.SetValue("popPort",account.PopPort);
					accountKey.SetValue("smtpPort",account.SmtpPort);
					accountKey.SetValue("timeOut",account.timeOut);
					accountKey.SetValue("defaultAddress",account.defaultAddress);
					accountKey.Close();
					// With the mark cleared, a second Save without further edits writes nothing.
					account.modify = false;
				}
			}
			myKey.Close();
			sendSavedEvent(1);
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			// Unsaved edits exist only in accounts, so they are lost along with the form.
			Close();
		}

		private void EmailConfiguration_Closed(object sender, EventArgs e)
		{
			// Runs however the window is closed, not only from Cancel.
			sendSavedEvent(0);
		}

		private void sendSavedEvent(int command)
		{
			if(SavedEvent != null)
			{
				SavedEvent(this,new EmailConfigurationEventArgs(command));
			}
		}
	}
}
