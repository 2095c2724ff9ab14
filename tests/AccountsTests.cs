/*
 * Drives the settings program's windows in-process. It checks that mail accounts are saved,
 * reloaded and dropped as expected, that registration codes are refused by both entry points, that
 * About shows the assembly's name and version, and that the Tools and Help menu items start the
 * utilities or report a failed link. Modal dialogs are worked by a polling timer that finds the
 * shown form and acts on it, because the click that opens a modal dialog does not return until it
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using KnockSettings;
using Microsoft.Win32;
using Xunit;
using SettingsForm = KnockSettings.KnockSettings;
using Timer = System.Windows.Forms.Timer;

public class AccountsTests
{
	const string AccountsKey = "Software\\Caldenor Networks\\Accounts";

	/// <summary>An install folder as the start script lays it out, with no accounts.</summary>
	static string NewInstall()
	{
		string data = TestSupport.NewInstall();
		// The false argument stops DeleteSubKeyTree from throwing when the key is absent, so every
		// test starts with no accounts.
		Registry.LocalMachine.DeleteSubKeyTree(AccountsKey,false);
		return data;
	}

	static T Get<T>(object target, string name)
	{
		return TestSupport.Get<T>(target,name);
	}

	/// <summary>Runs the action on the first shown form of type T, once; for the modal dialogs.</summary>
	static Timer WhenShown<T>(Action<T> action) where T : Form
	{
		Timer timer = new Timer();
		timer.Interval = 100;
		// The timer keeps ticking inside the modal dialog's message loop, which lets it act while
		// the opening click is still blocked.
		timer.Tick += delegate
		{
			foreach(Form form in new List<Form>(TestSupport.GetOpenForms()))
			{
				// The list is copied so the action can close forms during the walk. The Enabled
				// check stops a second matching form in the same tick from running the action
				// again.
				if(form is T && form.Visible && timer.Enabled)
				{
					timer.Stop();
					action((T)form);
				}
			}
		};
		timer.Start();
		return timer;
	}

	static EmailConfiguration OpenAccounts(SettingsForm form)
	{
		Get<Button>(form,"accountsButton").PerformClick();
		// The click leaves the accounts window in accountManager, where this reads it back.
		return Get<EmailConfiguration>(form,"accountManager");
	}

	static void AddAccount(EmailConfiguration accounts, string name, string box, string value)
	{
		// New selects the account it adds, so the boxes written next belong to that account.
		Get<Button>(accounts,"newButton").PerformClick();
		Get<TextBox>(accounts,"accountNameBox").Text = name;
		Get<TextBox>(accounts,box).Text = value;
	}

	[Fact]
	public void AccountsAreSavedSeenAgainAndCancelThrowsEditsAway()
	{
		NewInstall();
		SettingsForm form = new SettingsForm();
		form.Show();
		EmailConfiguration accounts = OpenAccounts(form);
		AddAccount(accounts,"Home","popServerBox","pop.home.example");
		AddAccount(accounts,"Work","emailAddressBox","me@work.example");
		// This switches back to Home, which is still marked from being added, so both accounts are
		// written.
		Get<ListBox>(accounts,"accountList").SelectedIndex = 0;
		Get<TextBox>(accounts,"userNameBox").Text = "homeuser";
		Get<NumericUpDown>(accounts,"popPortUD").Value = 995;
		Get<Button>(accounts,"saveButton").PerformClick();
		// Command 1 leaves the settings window listening; command 0 makes it stop.
		Assert.Same(form,Get<Delegate>(accounts,"SavedEvent").Target);
		Get<Button>(accounts,"cancelButton").PerformClick();
		// Command 0 has removed the handler, and closing this non-modal form has disposed it.
		Assert.Null(Get<Delegate>(accounts,"SavedEvent"));
		Assert.True(accounts.IsDisposed);

		// A fresh window reads the registry again, and the first account is selected on load, so
		// Home's fields show at once.
		accounts = OpenAccounts(form);
		ListBox list = Get<ListBox>(accounts,"accountList");
		Assert.Equal(new object[]{"Home","Work"},list.Items.Cast<object>());
		Assert.Equal("homeuser",Get<TextBox>(accounts,"userNameBox").Text);
		Assert.Equal(995,Get<NumericUpDown>(accounts,"popPortUD").Value);
		Assert.Equal("pop.home.example",Get<TextBox>(accounts,"popServerBox").Text);
		list.SelectedIndex = 1;
		Assert.Equal("me@work.example",Get<TextBox>(accounts,"emailAddressBox").Text);
		Get<TextBox>(accounts,"emailAddressBox").Text = "dropped@work.example";
		// The changed address is never saved, so the reopened window below still shows the old
		// one.
		Get<Button>(accounts,"cancelButton").PerformClick();

		accounts = OpenAccounts(form);
		Get<ListBox>(accounts,"accountList").SelectedIndex = 1;
		Assert.Equal("me@work.example",Get<TextBox>(accounts,"emailAddressBox").Text);
		accounts.Close();
		form.Close();
		form.Dispose();
	}

	[Fact]
	public void OnlyMarkedAccountsAreWrittenAndANewOneStartsFromTheDefaults()
	{
		NewInstall();
		foreach(string number in new string[]{"1","3"})
		{
			// Subkeys 1 and 3 hold no port values, and New must fill the gap with 2.
			RegistryKey key = Registry.LocalMachine.CreateSubKey(AccountsKey+"\\"+number);
			key.SetValue("accountName","Account "+number);
			key.SetValue("popServer","pop"+number+".example");
			key.Close();
		}
		EmailConfiguration accounts = new EmailConfiguration();
		accounts.Show();
		// Index 1 is account 3, because subkeys load sorted; editing it marks it.
		Get<ListBox>(accounts,"accountList").SelectedIndex = 1;
		Get<TextBox>(accounts,"popServerBox").Text = "edited.example";
		Get<Button>(accounts,"newButton").PerformClick();
		// Account 1 is changed elsewhere meanwhile: the window, which did not edit it, keeps off it.
		Registry.LocalMachine.OpenSubKey(AccountsKey+"\\1",true).SetValue("popServer","elsewhere.example");
		Get<Button>(accounts,"saveButton").PerformClick();
		accounts.Close();

		RegistryKey accountsKey = Registry.LocalMachine.OpenSubKey(AccountsKey);
		Assert.Equal(new string[]{"1","2","3"},accountsKey.GetSubKeyNames().OrderBy(name => name));
		Assert.Equal("elsewhere.example",accountsKey.OpenSubKey("1").GetValue("popServer"));
		// Nothing was written to account 1, so it still lacks the values a save would have added.
		Assert.Null(accountsKey.OpenSubKey("1").GetValue("smtpPort"));
		Assert.Equal("edited.example",accountsKey.OpenSubKey("3").GetValue("popServer"));
		RegistryKey added = accountsKey.OpenSubKey("2");
		// Numbers come back as integers, and the bool comes back as its text.
		Assert.Equal(new object[]{"","","",110,25,300,"False"},new string[]{"accountName","userName","smtpServer","popPort","smtpPort","timeOut","defaultAddress"}.Select(name => added.GetValue(name)));
	}

	[Fact]
	public void RegistrationCodeIsRefusedFromTheButtonAndTheMenu()
	{
		string data = NewInstall();
		List<string> messages = new List<string>();
		SettingsForm form = new SettingsForm();
		form.Show();
		using(Timer closer = TestSupport.CloseMessageBoxes(messages))
		{
			// A null entry means the Registration button is clicked; the other entry is the Help
			// menu's Enter Registration Key item.
			foreach(MenuItem menu in new MenuItem[]{null,form.Menu.MenuItems[1].MenuItems[2]})
			{
				using(Timer driver = WhenShown<KnockRegistration>(delegate(KnockRegistration registration)
				{
					Get<TextBox>(registration,"codeBox").Text = "ABCD-1234-EFGH";
					Get<Button>(registration,"registerButton").PerformClick();
					// The closer timer dismisses the refusal message, and Cancel then ends the
					// dialog so the opening click returns.
					Get<Button>(registration,"cancelButton").PerformClick();
				}))
				{
					if(menu == null)
						Get<Button>(form,"registrationButton").PerformClick();
					else
						menu.PerformClick();
				}
			}
			form.Close();
			form.Dispose();
		}
		string refused = "The registration code was not accepted.";
		Assert.Equal(new string[]{refused,refused},messages);
		// Neither route changed the stored registration fields.
		Assert.Equal(new object[]{false,"none"},TestSupport.Query(data+"knockitV2.mdb","SELECT registered,registrationCode FROM settings")[0]);
	}

	[Fact]
	public void AboutShowsTheNameAndVersionAndCloses()
	{
		NewInstall();
		SettingsForm form = new SettingsForm();
		form.Show();
		string shown = null;
		using(Timer driver = WhenShown<AboutBox>(delegate(AboutBox about)
		{
			shown = Get<Label>(about,"nameLabel").Text+" "+Get<Label>(about,"versionLabel").Text;
			Get<Button>(about,"okButton").PerformClick();
		}))
		{
			// Help, About.
			form.Menu.MenuItems[1].MenuItems[4].PerformClick();
		}
		Assert.Equal("KnockSettings Version "+typeof(AboutBox).Assembly.GetName().Version,shown);
		Assert.DoesNotContain(TestSupport.GetOpenForms(),open => open is AboutBox);
		form.Close();
		form.Dispose();
	}

	[Fact]
	public void UtilitiesStartsFromTheInstallFolderAndTheLinksEndInTheirMessage()
	{
		// The install folder is the Data folder's parent, and the utilities executable is copied
		// there.
		string install = NewInstall().Replace("Data/","");
		File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"KnockUtilities.exe"),install+"KnockUtilities.exe");
		List<string> messages = new List<string>();
		SettingsForm form = new SettingsForm();
		form.Show();
		using(Timer closer = TestSupport.CloseMessageBoxes(messages))
		{
			// Tools, Utilities starts the executable, while Help, Help and Help, Web Site each end
			// in a message box.
			form.Menu.MenuItems[0].MenuItems[0].PerformClick();
			form.Menu.MenuItems[1].MenuItems[1].PerformClick();
			form.Menu.MenuItems[1].MenuItems[3].PerformClick();
			form.Close();
			form.Dispose();
		}
		int started = 0;
		// Polls up to 100 times at 100 ms, reading each process's command line under /proc.
		// Processes that end or cannot be read during the scan are skipped.
		for(int i = 0; i < 100 && started == 0; i++)
		{
			Thread.Sleep(100);
			foreach(string process in Directory.GetDirectories("/proc"))
			{
				try
				{
					if(File.ReadAllText(process+"/cmdline").Contains(install+"KnockUtilities.exe"))
						started = int.Parse(Path.GetFileName(process));
				}
				catch(Exception)
				{
				}
			}
		}
		Assert.NotEqual(0,started);
		// The started utilities are stopped so they do not outlive the test.
		Process.GetProcessById(started).Kill();
		Assert.Equal(2,messages.Count(message => message.StartsWith("Unable to open link that was clicked.")));
	}
}
