using System;
using System.Collections.Generic;
using System.IO;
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
		TestSupport.Execute(live,"INSERT INTO addressStatus (emailAddress,emailName,name,numMessagesReceived,status,ipAddresses) VALUES (' a@b.example ','\"Al\"',NULL,3,200,'10.0.0.1000 10.0.0.1000 short')");
		TestSupport.Execute(live,"INSERT INTO addressStatus (emailName) VALUES ('nobody')");
		TestSupport.Execute(live,"INSERT INTO serversTable VALUES ('mail.example','open',1)");
		TestSupport.Execute(live,"INSERT INTO secretTable VALUES ('word',2,30,'2026-03-04 14:30:00',1)");
		TestSupport.Execute(live,"UPDATE settings SET popServer='  pop.example  '");
		File.WriteAllText(data+"../Messages/Relay/mail1.eml","x");

		List<string> messages = new List<string>();
		utilities form = new utilities();
		using(Timer closer = TestSupport.CloseMessageBoxes(messages))
		{
			form.Show();
			TestSupport.Get<Button>(form,"repairButton").PerformClick();
			form.Close();
		}

		Assert.Contains("Done Verifying Database you may now exit",messages);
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
}
