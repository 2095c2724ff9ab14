/*
 * Exercises the utilities form. The form repairs the live database by copying every table into a
 * new one made from template.mdb, restores from a backup, fixes message file names and picks
 * numbered backup names. Facts build a fresh install, seed rows with SQL, click buttons or call
 * private members by name, and read results back with queries. A TestSupport timer closes and
 * records message boxes. Every repair, even one where a table fails, ends with "Done Verifying
 * Database you may now exit". A completed repair keeps the previous database as knockitV2-N.mdb
 * and leaves no temp.mdb behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using KnockUtilities;
using Xunit;

public class UtilitiesTests
{
	[Fact]
	public void RepairCleansEveryTableIntoANewDatabaseAndKeepsTheOldOne()
	{
		string data = TestSupport.NewInstall();
		string live = data+"knockitV2.mdb";
		// This row trips each cleanup: spaces around the address, quotes in the name, a NULL name
		// that becomes "none", and an ip list with a repeat and a short entry, which shrinks to
		// one address.
		TestSupport.Execute(live,"INSERT INTO addressStatus (emailAddress,emailName,name,numMessagesReceived,status,ipAddresses) VALUES (' a@b.example ','\"Al\"',NULL,3,200,'10.0.0.1000 10.0.0.1000 short')");
		// A row with no emailAddress is dropped, so only one address survives the repair.
		TestSupport.Execute(live,"INSERT INTO addressStatus (emailName) VALUES ('nobody')");
		TestSupport.Execute(live,"INSERT INTO serversTable VALUES ('mail.example','open',1)");
		// Only the date part of created survives, since the repair keeps dates without their time
		// of day.
		TestSupport.Execute(live,"INSERT INTO secretTable VALUES ('word',2,30,'2026-03-04 14:30:00',1)");
		TestSupport.Execute(live,"UPDATE settings SET popServer='  pop.example  '");
		// The repair also empties the Relay message folder.
		File.WriteAllText(data+"../Messages/Relay/mail1.eml","x");

		List<string> messages = Repair();
		Assert.Contains("Done Verifying Database you may now exit",messages);
		// The old database is kept as knockitV2-1.mdb, the first free number from getFileName.
		Assert.True(File.Exists(data+"knockitV2-1.mdb"));
		Assert.False(File.Exists(data+"temp.mdb"));
		List<object[]> rows = TestSupport.Query(live,"SELECT emailAddress,emailName,name,numMessagesReceived,status,ipAddresses FROM addressStatus");
		Assert.Single(rows);
		Assert.Equal(new object[]{"a@b.example","Al","none",3,200,"10.0.0.1000"},rows[0]);
		Assert.Equal("open",TestSupport.Query(live,"SELECT status FROM serversTable WHERE server='mail.example'")[0][0]);
		Assert.Equal(new DateTime(2026,3,4),TestSupport.Query(live,"SELECT created FROM secretTable")[0][0]);
		Assert.Equal("pop.example",TestSupport.Query(live,"SELECT popServer FROM settings WHERE ID=1")[0][0]);
		Assert.Empty(Directory.GetFiles(data+"../Messages/Relay"));
	}

	/// <summary>
	/// Opens the form, clicks repair with the box timer running, and returns what it recorded; the
	/// form is closed but not disposed.
	/// </summary>
	static List<string> Repair()
	{
		List<string> messages = new List<string>();
		utilities form = new utilities();
		using(Timer closer = TestSupport.CloseMessageBoxes(messages))
		{
			form.Show();
			TestSupport.Get<Button>(form,"repairButton").PerformClick();
			form.Close();
		}
		return messages;
	}

	[Fact]
	public void RepairSaysWhichTableItCouldNotWrite()
	{
		string data = TestSupport.NewInstall();
		string live = data+"knockitV2.mdb";
		TestSupport.Execute(live,"INSERT INTO addressStatus (emailAddress,emailName) VALUES ('a@b.example','Al')");
		TestSupport.Execute(live,"INSERT INTO serversTable VALUES ('mail.example','open',1)");
		TestSupport.Execute(live,"INSERT INTO secretTable VALUES ('word',2,30,'2026-03-04',1)");
		TestSupport.Execute(live,"UPDATE settings SET popServer='pop.example'");
		// The new database refuses new servers and secrets and a changed settings row.
		TestSupport.Execute(data+"template.mdb","CREATE TRIGGER noServers BEFORE INSERT ON serversTable BEGIN SELECT RAISE(ABORT,'refused'); END; CREATE TRIGGER noSecrets BEFORE INSERT ON secretTable BEGIN SELECT RAISE(ABORT,'refused'); END; CREATE TRIGGER noSettings BEFORE UPDATE ON settings BEGIN SELECT RAISE(ABORT,'refused'); END;");
		List<string> messages = Repair();
		Assert.Contains(messages,m => m.StartsWith("2373 Error checking servers table") && m.Contains("refused"));
		Assert.Contains(messages,m => m.StartsWith("2382 Error checking secrets table") && m.Contains("refused"));
		Assert.Contains(messages,m => m.StartsWith("2390 Error checking settings table") && m.Contains("refused"));
		// Addresses that can't be written stop the repair before the live database is replaced.
		TestSupport.Execute(data+"template.mdb","CREATE TRIGGER noAddresses BEFORE INSERT ON addressStatus BEGIN SELECT RAISE(ABORT,'refused'); END;");
		messages = Repair();
		Assert.Contains(messages,m => m.StartsWith("Error saving addresses") && m.Contains("refused"));
		Assert.Contains("Done Verifying Database you may now exit",messages);
		Assert.False(File.Exists(data+"knockitV2-2.mdb"));
		Assert.Equal("Al",TestSupport.Query(live,"SELECT emailName FROM addressStatus")[0][0]);
	}

	/// <summary>A backup made from the template; in the older layout its address table has no ID, returnPath or ipAddresses.</summary>
	static void MakeBackup(string data, string file, bool olderLayout)
	{
		File.Copy(data+"template.mdb",file);
		if(olderLayout)
		{
			TestSupport.Execute(file,"DROP TABLE addressStatus; CREATE TABLE addressStatus (emailAddress VARCHAR(150), emailName VARCHAR(64), name VARCHAR(50), server VARCHAR(64), subject VARCHAR(245), knockDelete VARCHAR(50), numMessagesReceived INT, status INT, firstReceivedDate DATETIME, lastReceivedDate DATETIME, lastServer VARCHAR(64))");
		}
		// One new address, one that the live database also holds under another name, and one with
		// no name.
		TestSupport.Execute(file,"INSERT INTO addressStatus (emailAddress,emailName,status) VALUES ('new@b.example','New',100), ('old@b.example','Changed',100), ('noname@b.example',NULL,100)");
		TestSupport.Execute(file,"INSERT INTO serversTable VALUES ('mail.example','closed',0)");
		TestSupport.Execute(file,"INSERT INTO secretTable VALUES ('word',5,9,'2026-05-06 00:00:00',0)");
		// Backup settings differ from the install's, so a restore can be seen in the settings row.
		TestSupport.Execute(file,"UPDATE settings SET popServer='pop.backup', popPort=995");
	}

	/// <summary>The live database before a restore: one address the backup also holds, one server and one secret it overwrites.</summary>
	static string LiveBeforeRestore()
	{
		string data = TestSupport.NewInstall();
		TestSupport.Execute(data+"knockitV2.mdb","INSERT INTO addressStatus (emailAddress,emailName,status) VALUES ('old@b.example','Kept',200)");
		TestSupport.Execute(data+"knockitV2.mdb","INSERT INTO serversTable VALUES ('mail.example','open',1)");
		TestSupport.Execute(data+"knockitV2.mdb","INSERT INTO secretTable VALUES ('word',1,1,'2026-01-01',1)");
		return data;
	}

	static void AssertRestored(string data, List<string> messages)
	{
		string live = data+"knockitV2.mdb";
		List<object[]> rows = TestSupport.Query(live,"SELECT emailAddress,emailName,ipAddresses,returnPath FROM addressStatus ORDER BY emailAddress");
		Assert.Equal(2,rows.Count);
		Assert.Equal(new object[]{"new@b.example","New","none","none"},rows[0]);
		// The address in both databases keeps its live name "Kept" and the backup's nameless
		// address is absent; ipAddresses and returnPath read "none" even from the older layout.
		Assert.Equal(new object[]{"old@b.example","Kept","none","none"},rows[1]);
		// Servers, secrets and settings take the backup's values.
		Assert.Equal(new object[]{"closed",false},TestSupport.Query(live,"SELECT status,listServ FROM serversTable")[0]);
		Assert.Equal(new object[]{5,9},TestSupport.Query(live,"SELECT count,days FROM secretTable")[0]);
		Assert.Equal(new object[]{"pop.backup",995},TestSupport.Query(live,"SELECT popServer,popPort FROM settings")[0]);
		Assert.True(File.Exists(data+"knockitV2-1.mdb"));
		Assert.Contains("Done Verifying Database you may now exit",messages);
	}

	[Fact]
	public void RestoreFromAChosenBackupMergesItThenRepairs()
	{
		string data = LiveBeforeRestore();
		string backup = data+"chosen.mdb";
		MakeBackup(data,backup,true);
		List<string> messages = new List<string>();
		utilities form = new utilities();
		using(Timer closer = TestSupport.CloseMessageBoxes(messages))
		{
			form.Show();
			// A repair first, so that the restore runs on commands that the adapters have built before.
			TestSupport.Get<Button>(form,"repairButton").PerformClick();
			// What Browse sets when its dialog was cancelled once, then when a file is chosen in it.
			TestSupport.Set(form,"cancelFlag",true);
			TestSupport.Set(form,"myFileName",backup);
			TestSupport.Set(form,"sourceDataBaseFile",backup);
			// With those fields set, Restore merges the chosen file and then repairs, so it shows
			// both "DataBase Restore Complete" and the done box.
			TestSupport.Get<Button>(form,"restoreButton").PerformClick();
			form.Close();
		}
		Assert.Contains("DataBase Restore Complete",messages);
		AssertRestored(data,messages);
	}

	[Theory]
	[InlineData("restoreDefault",false)]
	[InlineData("fixErrors",false)]
	[InlineData("restoreDefault",true)]
	public void StartSwitchesRunFromMain(string startSwitch, bool olderBackup)
	{
		// Main runs the switched task by itself; the exit timer closes every open form once the
		// done box has been recorded, which lets Main return.
		string data = LiveBeforeRestore();
		MakeBackup(data,data+"knockitV2Bak.mdb",olderBackup);
		// A file in Retry shows that each switch empties that folder.
		File.WriteAllText(data+"../Messages/Retry/mail.eml","x");
		List<string> messages = new List<string>();
		using(Timer closer = TestSupport.CloseMessageBoxes(messages))
		using(Timer exit = new Timer())
		{
			exit.Interval = 200;
			exit.Tick += delegate
			{
				if(messages.Contains("Done Verifying Database you may now exit"))
				{
					foreach(Form form in new List<Form>(TestSupport.GetOpenForms()))
					{
						form.Close();
					}
				}
			};
			exit.Start();
			// Main is private and static, so it is called through reflection with the switch as
			// its only argument.
			typeof(utilities).GetMethod("Main",System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static).Invoke(null,new object[]{new string[]{startSwitch}});
			// The static fixErrors field is reset so it does not carry into the next fact.
			TestSupport.Set(typeof(utilities),"fixErrors",false);
		}
		Assert.Empty(Directory.GetFiles(data+"../Messages/Retry"));
		if(olderBackup)
		{
			// The automatic restore can't read the older layout: it says so, and the repair still runs.
			Assert.Contains(messages,m => m.StartsWith("There was a problem restoring your database"));
			Assert.Equal("Kept",TestSupport.Query(data+"knockitV2.mdb","SELECT emailName FROM addressStatus")[0][0]);
			Assert.Contains("Done Verifying Database you may now exit",messages);
		}
		else if(startSwitch=="restoreDefault")
		{
			// The automatic restore merges without the "DataBase Restore Complete" box that the
			// button shows.
			Assert.DoesNotContain("DataBase Restore Complete",messages);
			AssertRestored(data,messages);
		}
		else
		{
			// fixErrors only repairs: the pre-repair copy knockitV2-1.mdb still names the address
			// "Kept".
			Assert.Equal("Kept",TestSupport.Query(data+"knockitV2-1.mdb","SELECT emailName FROM addressStatus")[0][0]);
			Assert.Contains("Done Verifying Database you may now exit",messages);
		}
	}

	[Fact]
	public void CheckFileNamesRenamesWhatWindowsCanNotHold()
	{
		string data = TestSupport.NewInstall();
		// Colons, asterisks and question marks each become an underscore; names without them are
		// left alone, and the status box counts the two renamed files.
		File.WriteAllText(data+"../Messages/Relay/a:b*c.eml","x");
		File.WriteAllText(data+"../Messages/Retry/d?e.eml","x");
		File.WriteAllText(data+"../Messages/Retry/good.eml","x");
		utilities form = new utilities();
		form.Show();
		TestSupport.Get<Button>(form,"checkFileNameButton").PerformClick();
		string status = TestSupport.Get<TextBox>(form,"statusBox").Text;
		form.Close();
		Assert.True(File.Exists(data+"../Messages/Relay/a_b_c.eml"));
		Assert.Equal(new string[]{"d_e.eml","good.eml"},Array.ConvertAll(Directory.GetFiles(data+"../Messages/Retry"),Path.GetFileName).OrderBy(n => n).ToArray());
		Assert.Contains("2 file names fixed",status);
	}

	[Fact]
	public void HelpReachesProcessStartAndExitCloses()
	{
		TestSupport.NewInstall();
		utilities form = new utilities();
		form.Show();
		// TestSupport.Call wraps what the handler throws, so the Process.Start failure is found as
		// InnerException.
		Exception thrown = Assert.ThrowsAny<Exception>(() => TestSupport.Call(form,"helpMenuItem_Click",null,EventArgs.Empty));
		// No help viewer can be reached here: the failure is Process.Start's own.
		Assert.IsType<System.ComponentModel.Win32Exception>(thrown.InnerException);
		// Exit disposes the form.
		TestSupport.Get<Button>(form,"exitButton").PerformClick();
		Assert.True(form.IsDisposed);
	}

	[Fact]
	public void CheckStringTrimsCutsAndStripsQuotes()
	{
		utilities form = NewForm();
		// Null or blank input gives "none".
		Assert.Equal("none",TestSupport.Call(form,"checkString",null,10));
		Assert.Equal("none",TestSupport.Call(form,"checkString","   ",10));
		// Quotes are removed and the text is trimmed and cut to the length: "ab \"c" with 3 gives
		// "ab".
		Assert.Equal("ab",TestSupport.Call(form,"checkString","ab \"c",3));
		// A string made only of quotes becomes empty, not "none", so the blank check comes before
		// the quotes are removed.
		Assert.Equal("",TestSupport.Call(form,"checkString","\"\"",10));
		// checkDate drops the time of day.
		Assert.Equal(new DateTime(2026,3,4),TestSupport.Call(form,"checkDate",new DateTime(2026,3,4,14,30,0)));
	}

	[Fact]
	public void CheckIpAddressesDropsShortAndRepeatedEntries()
	{
		utilities form = NewForm();
		// Entries are split on spaces: "short" is dropped, the repeat is removed and the double
		// space adds no empty entry. Order is not kept, so the result is sorted before comparing.
		string result = (string)TestSupport.Call(form,"checkIpAddresses","192.168.1.10 short 192.168.1.10  10.20.30.40");
		Assert.Equal(new string[]{"10.20.30.40","192.168.1.10"},result.Split(' ').OrderBy(a => a).ToArray());
		Assert.Equal("none",TestSupport.Call(form,"checkIpAddresses",""));
		// Seven-character entries count as short too, so a list with only those gives "none".
		Assert.Equal("none",TestSupport.Call(form,"checkIpAddresses","1.2.3.4 5.6.7.8"));
	}

	[Fact]
	public void GetFileNameCountsUpThenReusesTheOldestOfFive()
	{
		string data = TestSupport.NewInstall();
		utilities form = new utilities();
		// With no backups yet, the first name is knockitV2-1.mdb.
		Assert.Equal(data+"knockitV2-1.mdb",TestSupport.Call(form,"getFileName"));
		// All five numbers exist; file 3 gets the oldest write time, nine days back, against one
		// to five days for the rest.
		for(int i=1;i<=5;i++)
		{
			File.WriteAllText(data+"knockitV2-"+i+".mdb","");
			File.SetLastWriteTime(data+"knockitV2-"+i+".mdb",DateTime.Now.AddDays(i==3 ? -9 : -i));
		}
		string[] listed = Array.ConvertAll(new DirectoryInfo(data).GetFiles("knockitV2-*.mdb"),f => f.Name);
		// With five backups, getFileName reuses the oldest. The number it returns is that file's
		// position in the directory listing plus one, so the check uses that position and does not
		// rely on listing order.
		Assert.Equal(data+"knockitV2-"+(Array.IndexOf(listed,"knockitV2-3.mdb")+1)+".mdb",TestSupport.Call(form,"getFileName"));
		File.Delete(data+"knockitV2-5.mdb");
		// Once one of the five numbers is free, it is used instead.
		Assert.Equal(data+"knockitV2-5.mdb",TestSupport.Call(form,"getFileName"));
	}

	/// <summary>
	/// A fresh install lets the constructor find its files; the form is not shown, since only
	/// private helpers are called on it.
	/// </summary>
	static utilities NewForm()
	{
		TestSupport.NewInstall();
		return new utilities();
	}
}
