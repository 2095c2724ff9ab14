/*
 * Drives the settings window and its helpers against a fresh install made by TestSupport, reaching
 * private controls and fields by name. Each fact opens the form as Main does, with a SavedEvent
 * listener that records each event. It then edits controls, clicks buttons, and checks both the
 * database settings row and the XML settings file read through KnockFiler. A TestSupport timer
 * closes message boxes and records each one, so the facts can count and match them; where a box
 * asks a question, the timer answers with the DialogResult given. The last facts call KnockFiler
 * and EventHandlerSet directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using KnockSettings;
using Xunit;
using SettingsForm = KnockSettings.KnockSettings;

public class SettingsTests
{
	/// <summary>Opens the window with a listener that records each event, as Main does.</summary>
	static SettingsForm Open(List<string> events)
	{
		SettingsForm form = new SettingsForm();
		// Each event becomes "command,message,status", so a save with an empty message and status
		// 0 shows as "1,,0" and the close notice as "0,,1".
		form.SavedEvent += delegate(object sender, KnockMainEventArgs e) {events.Add(e.command+","+e.message+","+e.status);};
		// By the time Show returns, the controls hold the stored values, as the first fact checks.
		form.Show();
		return form;
	}

	/// <summary>
	/// Reads a private field or control of the form by its exact name through TestSupport.
	/// </summary>
	static T Get<T>(SettingsForm form, string name)
	{
		return TestSupport.Get<T>(form,name);
	}

	/// <summary>
	/// A new KnockFiler reads the default XML file: setting SettingName selects the entry and
	/// SettingValue returns it.
	/// </summary>
	static string Setting(string name)
	{
		KnockFiler filer = new KnockFiler();
		filer.SettingName = name;
		return filer.SettingValue;
	}

	[Fact]
	public void OpenShowsTheSettingsRowAndTheXmlSettings()
	{
		string data = TestSupport.NewInstall();
		// The row is written before Open, so every value checked below must come from the form's
		// load.
		TestSupport.Execute(data+"knockitV2.mdb","UPDATE settings SET userName='me',password='pw',popServer='pop.example',pendingEmailDays=12,sendEmailRecievedMessage=0,sendKnockItTagLine=0");
		List<string> messages = new List<string>();
		using(Timer closer = TestSupport.CloseMessageBoxes(messages))
		{
			SettingsForm form = Open(new List<string>());
			Assert.Equal("pop.example",Get<TextBox>(form,"popTextBox").Text);
			Assert.Equal(12,Get<NumericUpDown>(form,"pendingDaysUD").Value);
			Assert.True(Get<RadioButton>(form,"stealthRadio").Checked);
			Assert.True(Get<CheckBox>(form,"loginRequired").Checked && Get<TextBox>(form,"userNameTextBox").Enabled);
			// spamThresholdUD, dnsServer1Box and rDisplayAll are not written above, so their
			// values come from the install's XML settings file.
			Assert.Equal(900,Get<NumericUpDown>(form,"spamThresholdUD").Value);
			Assert.Equal("192.0.2.53",Get<TextBox>(form,"dnsServer1Box").Text);
			Assert.True(Get<CheckBox>(form,"rDisplayAll").Checked);
			// hasChanges stays false after the load, so loading alone leaves nothing to save and
			// closing does not ask.
			Assert.False(Get<bool>(form,"hasChanges"));
			form.Close();
			form.Dispose();
		}
		// No box may appear during a load, or during a close with nothing changed.
		Assert.Empty(messages);
	}

	[Fact]
	public void EverySaveWritesBothStoresAndTellsListeners()
	{
		string data = TestSupport.NewInstall();
		List<string> messages = new List<string>();
		List<string> events = new List<string>();
		using(Timer closer = TestSupport.CloseMessageBoxes(messages))
		{
			SettingsForm form = Open(events);
			Get<TextBox>(form,"popTextBox").Text = "pop2.example";
			Get<NumericUpDown>(form,"spamThresholdUD").Value = 750;
			Get<Button>(form,"saveButton").PerformClick();
			// One click sends exactly one event: command 1, empty message, status 0.
			Assert.Equal(new string[]{"1,,0"},events.ToArray());
			KnockFiler filer = new KnockFiler();
			filer.SettingName = "spamThreshold";
			// The file is changed behind the form; the second save still writes the box's value
			// over it, so "0.75" is read back and not "0.5".
			filer.setSettingValue("0.5");
			Get<Button>(form,"saveButton").PerformClick();
			Assert.Equal(new string[]{"1,,0","1,,0"},events.ToArray());
			Assert.Empty(messages);
			form.Close();
			form.Dispose();
		}
		// The row holds the edited POP server, so a save writes the database as well as the file.
		Assert.Equal("pop2.example",TestSupport.Query(data+"knockitV2.mdb","SELECT popServer FROM settings WHERE ID=1")[0][0]);
		// The box's 750 is stored in the file as "0.75", the box value divided by 1000.
		Assert.Equal("0.75",Setting("spamThreshold"));
	}

	[Fact]
	public void ResetShowsTheStoredValuesAgainAndSaysWhatItCouldNotLoad()
	{
		string data = TestSupport.NewInstall();
		List<string> messages = new List<string>();
		using(Timer closer = TestSupport.CloseMessageBoxes(messages))
		{
			SettingsForm form = Open(new List<string>());
			Get<TextBox>(form,"popTextBox").Text = "edited";
			Get<TextBox>(form,"dnsServer1Box").Text = "edited";
			// Reset throws away unsaved edits in both a database-backed box and a file-backed box;
			// "none" is the fresh install's POP server.
			Get<Button>(form,"resetButton").PerformClick();
			Assert.Equal("none",Get<TextBox>(form,"popTextBox").Text);
			Assert.Equal("192.0.2.53",Get<TextBox>(form,"dnsServer1Box").Text);
			Assert.False(Get<bool>(form,"hasChanges"));
			Assert.Empty(messages);
			// A file setting that its box can't hold.
			KnockFiler filer = new KnockFiler();
			filer.SettingName = "pTokenLimit";
			// The next reset reports exactly one box, beginning "Error loading the settings file",
			// instead of throwing.
			filer.setSettingValue("5000");
			Get<Button>(form,"resetButton").PerformClick();
			Assert.StartsWith("Error loading the settings file",Assert.Single(messages));
			// A settings row that can't be read.
			TestSupport.Execute(data+"knockitV2.mdb","UPDATE settings SET subjectText=NULL");
			Get<Button>(form,"resetButton").PerformClick();
			// Only one more box appears, the database error, even though pTokenLimit still holds
			// 5000.
			Assert.Equal(2,messages.Count);
			Assert.StartsWith("Error loading settings",messages[1]);
			form.Close();
			form.Dispose();
		}
	}

	[Fact]
	public void ExitAndCloseAskToSaveAndSendCommandZero()
	{
		string data = TestSupport.NewInstall();
		List<string> messages = new List<string>();
		List<string> events = new List<string>();
		// Answering Yes to "Save Changes" makes Exit save first, so the save event 1,,0 comes
		// before the close notice 0,,1.
		using(Timer closer = TestSupport.CloseMessageBoxes(messages,DialogResult.Yes))
		{
			SettingsForm form = Open(events);
			Get<TextBox>(form,"popTextBox").Text = "saved.example";
			Get<Button>(form,"exitButton").PerformClick();
			// Exit has already closed the form, so only Dispose is left.
			form.Dispose();
		}
		Assert.Equal(new string[]{"Save Changes"},messages.ToArray());
		Assert.Equal(new string[]{"1,,0","0,,1"},events.ToArray());
		messages.Clear();
		events.Clear();
		// Answering No drops the edit but still sends 0,,1, and the row keeps the value saved
		// earlier.
		using(Timer closer = TestSupport.CloseMessageBoxes(messages,DialogResult.No))
		{
			SettingsForm form = Open(events);
			Get<TextBox>(form,"popTextBox").Text = "dropped.example";
			form.Close();
			form.Dispose();
		}
		Assert.Equal(new string[]{"Save Changes"},messages.ToArray());
		Assert.Equal(new string[]{"0,,1"},events.ToArray());
		Assert.Equal("saved.example",TestSupport.Query(data+"knockitV2.mdb","SELECT popServer FROM settings WHERE ID=1")[0][0]);
		// A save that can't reach the database says so, and Exit and Close leave the window open.
		messages.Clear();
		events.Clear();
		using(Timer closer = TestSupport.CloseMessageBoxes(messages,DialogResult.Yes))
		{
			SettingsForm form = Open(events);
			Get<TextBox>(form,"popTextBox").Text = "kept.example";
			// Moving the database away makes the save fail; the form reports "Error saving
			// settings" and stays open instead of closing with unsaved edits.
			File.Move(data+"knockitV2.mdb",data+"away.mdb");
			Get<Button>(form,"exitButton").PerformClick();
			form.Close();
			Assert.False(form.IsDisposed);
			File.Move(data+"away.mdb",data+"knockitV2.mdb");
			Get<Button>(form,"exitButton").PerformClick();
			Assert.True(form.IsDisposed);
		}
		// The five boxes are "Save Changes" and an error for the failed Exit, then the same pair
		// for the failed Close, then "Save Changes" for the last Exit, which succeeds once the
		// file is back.
		Assert.Equal(5,messages.Count);
		Assert.StartsWith("Error saving settings",messages[1]);
		Assert.StartsWith("Error saving settings",messages[3]);
		// Failed saves send no event, so only the last save and its close notice are recorded.
		Assert.Equal(new string[]{"1,,0","0,,1"},events.ToArray());
		Assert.Equal("kept.example",TestSupport.Query(data+"knockitV2.mdb","SELECT popServer FROM settings WHERE ID=1")[0][0]);
	}

	[Fact]
	public void LoginBoxEnablesTheCredentialsAndNoLoginClearsThem()
	{
		TestSupport.NewInstall();
		using(Timer closer = TestSupport.CloseMessageBoxes(new List<string>(),DialogResult.No))
		{
			SettingsForm form = Open(new List<string>());
			TextBox userName = Get<TextBox>(form,"userNameTextBox");
			TextBox password = Get<TextBox>(form,"passwordTextBox");
			// A fresh install needs no login, so the credential boxes start disabled.
			Assert.False(Get<CheckBox>(form,"loginRequired").Checked || userName.Enabled || password.Enabled);
			Get<CheckBox>(form,"loginRequired").Checked = true;
			Assert.True(userName.Enabled && password.Enabled);
			userName.Text = "me";
			// loginDefault writes "NoSmtpLogin" over the typed text in both boxes and unticks
			// loginRequired, which disables them again.
			Get<Button>(form,"loginDefault").PerformClick();
			Assert.Equal("NoSmtpLogin",userName.Text);
			Assert.Equal("NoSmtpLogin",password.Text);
			Assert.False(Get<CheckBox>(form,"loginRequired").Checked || userName.Enabled || password.Enabled);
			form.Close();
			form.Dispose();
		}
	}

	[Fact]
	public void ResponseModesFollowThePendingDaysAndTheReplies()
	{
		TestSupport.NewInstall();
		List<string> messages = new List<string>();
		using(Timer closer = TestSupport.CloseMessageBoxes(messages,DialogResult.No))
		{
			SettingsForm form = Open(new List<string>());
			NumericUpDown pendingDays = Get<NumericUpDown>(form,"pendingDaysUD");
			CheckBox userResponse = Get<CheckBox>(form,"sendUserResponseCheck");
			CheckBox knockResponse = Get<CheckBox>(form,"sendKnockResponseCheck");
			Assert.True(Get<RadioButton>(form,"standardRadio").Checked);
			// 1000 pending days selects invisibleRadio and clears both reply boxes.
			pendingDays.Value = 1000;
			Assert.True(Get<RadioButton>(form,"invisibleRadio").Checked);
			Assert.False(userResponse.Checked || knockResponse.Checked);
			// The private Leave handler is called directly in place of focus leaving the box; it
			// warns once about Invisible Mode.
			TestSupport.Call(form,"pendingDays_Leave",form,EventArgs.Empty);
			Assert.Contains("Invisible Mode",messages[0]);
			Get<RadioButton>(form,"stealthRadio").Checked = true;
			// Choosing stealth sets pending days to 7 and leaves invisible mode.
			Assert.Equal(7,pendingDays.Value);
			Assert.False(Get<RadioButton>(form,"invisibleRadio").Checked);
			// Ticking a reply box moves the mode back to standard.
			knockResponse.Checked = true;
			Assert.True(Get<RadioButton>(form,"standardRadio").Checked);
			// 45 days in standard mode becomes 1 when the box is left, with no new box, as the
			// single recorded message shows.
			pendingDays.Value = 45;
			TestSupport.Call(form,"pendingDays_Leave",form,EventArgs.Empty);
			Assert.Equal(1,pendingDays.Value);
			Assert.Single(messages);
			form.Close();
			form.Dispose();
		}
	}

	[Fact]
	public void DisplayAllChecksEveryBoxAndClearingOneClearsIt()
	{
		TestSupport.NewInstall();
		using(Timer closer = TestSupport.CloseMessageBoxes(new List<string>(),DialogResult.No))
		{
			SettingsForm form = Open(new List<string>());
			CheckBox all = Get<CheckBox>(form,"rDisplayAll");
			string[] names = {"rDisplayAccept","rDisplayPending","rDisplayDenied","rDisplayNewPending","rDisplayAllNew"};
			foreach(string name in names)
			{
				CheckBox box = Get<CheckBox>(form,name);
				// A user's click: it toggles the box, then raises Click.
				TestSupport.Call(box,"OnClick",EventArgs.Empty);
				// Every box starts ticked because rDisplayAll is on; unticking one box also
				// unticks rDisplayAll.
				Assert.False(box.Checked || all.Checked);
				// Ticking rDisplayAll again ticks every box, which readies the next pass of the
				// loop.
				all.Checked = true;
				Assert.True(box.Checked);
			}
			form.Close();
			form.Dispose();
		}
	}

	[Fact]
	public void KnockFilerReadsWritesAndCreatesSettings()
	{
		string data = TestSupport.NewInstall();
		// The fresh install's groupSize is "10".
		Assert.Equal("10",Setting("groupSize"));
		KnockFiler filer = new KnockFiler();
		filer.SettingName = "groupSize";
		// setSettingValue writes straight to the file, since a new KnockFiler reads "12" back.
		filer.setSettingValue("12");
		Assert.Equal("12",Setting("groupSize"));
		// Assigning SettingValue and then selecting a missing name creates that entry with the
		// assigned value; a new filer reads "newSetting" as "9".
		filer.SettingValue = "9";
		filer.SettingName = "newSetting";
		Assert.Equal("9",filer.SettingValue);
		// otherSetting keeps its install value, so creating an entry leaves the others alone.
		Assert.Equal("4",Setting("otherSetting"));
		Assert.Equal("9",Setting("newSetting"));
		// Another settings file is read and written in place of the default one.
		File.Copy(data+"myXMLSettings.xml",data+"other.xml");
		KnockFiler other = new KnockFiler();
		// SettingsFileName points this filer at other.xml in the same data folder; its write
		// leaves the default file's groupSize at "12".
		other.SettingsFileName = "other.xml";
		other.SettingName = "groupSize";
		other.setSettingValue("20");
		Assert.Equal("12",Setting("groupSize"));
		Assert.Equal("20",other.SettingValue);
		// Selecting thirdSetting through this filer adds nothing to the default file.
		other.SettingName = "thirdSetting";
		Assert.Equal("4",other.SettingValue);
		Assert.DoesNotContain("thirdSetting",File.ReadAllText(data+"myXMLSettings.xml"));
	}

	[Fact]
	public void EventHandlerSetRunsEveryHandlerOfAKeyThroughTheSynchronizedWrapper()
	{
		EventHandlerSet inner = new EventHandlerSet();
		// Handlers added through the wrapper land in inner: inner[key] is the same delegate as
		// set[key], and firing inner later runs them.
		EventHandlerSet set = EventHandlerSet.Synchronized(inner);
		object key = new object();
		List<string> calls = new List<string>();
		KnockMainEventHandler first = delegate(object sender, KnockMainEventArgs e) {calls.Add("first "+e.command);};
		set.AddHandler(key,first);
		set.AddHandler(key,new KnockMainEventHandler(delegate(object sender, KnockMainEventArgs e) {calls.Add("second "+e.command);}));
		set.AddHandler(new object(),new KnockMainEventHandler(delegate(object sender, KnockMainEventArgs e) {calls.Add("other");}));
		// Fire runs only the handlers of the given key, in the order they were added; the handler
		// under another key never runs.
		set.Fire(key,this,new KnockMainEventArgs(1,"",0));
		Assert.Equal(new string[]{"first 1","second 1"},calls.ToArray());
		Assert.Same(inner[key],set[key]);
		// RemoveHandler drops only the given delegate, so the second handler still runs.
		set.RemoveHandler(key,first);
		calls.Clear();
		inner.Fire(key,this,new KnockMainEventArgs(2,"",0));
		Assert.Equal(new string[]{"second 2"},calls.ToArray());
	}
}
