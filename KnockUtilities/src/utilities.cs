/*
 * Restores and repairs the program's Jet (.mdb) database. A restore reads the addressStatus,
 * serversTable, secretTable and settings tables from a file the user picks and merges each into
 * knockitV2.mdb through per-table check methods, then starts a repair. The parameterless check
 * methods read the same tables from knockitV2.mdb and merge them into the file named by
 * targetDataBaseFile. createTempFile makes that target from template.mdb, and saveDatabaseFiles
 * moves knockitV2.mdb into a rotating backup and puts the target in its place. The methods share
 * the restoreDataBaseFlag, cancelFlag and autoRestoreFlag fields, the myStatus progress form and
 * the myTempConnection and myRepairConnection connections.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;

namespace KnockUtilities
{
	public partial class utilities : System.Windows.Forms.Form
	{
		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread for dialogs such as the
		/// OpenFileDialog used by the browse button.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			// Only the first argument is read. Any value other than the two known words is ignored
			// and the form starts normally.
			if(args.Length>0)
			{
				switch(args[0])
				{
					// These static flags are set before the form is created, so they are already
					// in place when it runs.
					case "restoreDefault":
						restoreDefault = true;
						break;
					case "fixErrors":
						fixErrors = true;
						break;
					default:
						break;
				}
			}
			Application.Run(new utilities());

		}

		/// <summary>
		/// Creates the target database file from the template.
		/// </summary>
		private bool createTempFile()
		{
			// Test if files don't exist
			string myFileString="template.mdb";
			// The target name comes from the field, so callers must set targetDataBaseFile before
			// calling.
			string myTempFileString = targetDataBaseFile;
			bool creationCheck = false;
			FileInfo fTest = new FileInfo(myDataPath+myTempFileString);
			// Any old target is deleted first, so the copy always starts from the template and not
			// from an earlier run.
			if(fTest.Exists)
			{
				fTest.Delete();
			}
			fTest = new FileInfo(myDataPath+myFileString);
			try
			{
				// If template.mdb is missing, nothing is copied. Because the old target was
				// already deleted, the Exists check below then returns false.
				if(fTest.Exists)
				{
					// create the necessary files
					fTest.CopyTo(myDataPath+myTempFileString,true);
				}
				fTest = new FileInfo(myDataPath+myTempFileString);
				creationCheck = fTest.Exists;
			}
			catch(Exception)
			{
				// Any IO exception reaches this message, including a locked file or a missing
				// folder, not only a full disk.
				MessageBox.Show("Error creating files, make sure"+
									"\r\nthere is enough space on your hard drive");
				creationCheck=false;
			}
			return(creationCheck);
		}

		/// <summary>
		/// Moves the current database to a backup file and puts the new one in its place.
		/// </summary>
		private bool saveDatabaseFiles()
		{
			bool saveCheck = false;
			// This call sits outside the try, so an error listing the data folder goes to the
			// caller instead of the message box.
			string backupFileName = getFileName();
			FileInfo fTest = new FileInfo(myDataPath+"knockitV2.mdb");
			try
			{
				// When knockitV2.mdb does not exist, nothing is moved and false is returned, even
				// if a new target file is ready.
				if(fTest.Exists)
				{
					FileInfo backupFile = new FileInfo(backupFileName);
					if(backupFile.Exists)
					{
						// FileInfo.MoveTo throws when the destination exists, so the backup slot
						// being reused is cleared first.
						backupFile.Delete();
					}
					// The live file must leave its name before the target can take it. If the
					// second move throws, the live data stays under the backup name and false is
					// returned.
					fTest.MoveTo(backupFileName);
					fTest = new FileInfo(myDataPath+targetDataBaseFile);
					fTest.MoveTo(myDataPath+"knockitV2.mdb");
					fTest = new FileInfo(myDataPath+"knockitV2.mdb");
					saveCheck = fTest.Exists;
				}
			}
			catch(Exception)
			{
				MessageBox.Show("Error creating files, make sure"+
									"\r\nthere is enough space on your hard drive");
				saveCheck=false;
			}
			return(saveCheck);
		}

		/// <summary>
		/// Returns the name of the next backup file, reusing the oldest once five exist.
		/// </summary>
		private string getFileName()
		{
			DirectoryInfo dataDirectory = new DirectoryInfo(myDataPath);
			// Only files named like knockitV2-*.mdb count as backups.
			FileInfo[] backupFiles = dataDirectory.GetFiles("knockitV2-*.mdb");
			int fileNumber = 1;
			DateTime oldestDate = DateTime.Now;
			// With fewer than five backups, the next number is the count plus one. For example,
			// three backups give knockitV2-4.mdb.
			if(backupFiles.Length>=5)
			{
				// With five or more, the slot with the earliest LastWriteTime is reused. The
				// number is the file's position in the array plus one, so it matches the file's
				// own name only when the array is in name order.
				for(int i=0;i<backupFiles.Length;i++)
				{
					// The search starts from the current time, so if no backup is older than now,
					// fileNumber stays 1.
					if(backupFiles[i].LastWriteTime<oldestDate)
					{
						oldestDate = backupFiles[i].LastWriteTime;
						fileNumber = i+1;
					}
				}
			}
			else
			{
				fileNumber = backupFiles.Length+1;
			}
			return(myDataPath+"knockitV2-"+fileNumber+".mdb");
		}

		private void restoreButton_Click(object sender, System.EventArgs e)
		{
			// A restore merges straight into the live knockitV2.mdb rather than into a temporary
			// copy.
			targetDataBaseFile = "knockitV2.mdb";
			restoreDataBaseFlag = true;
			cancelFlag = false;
			try
			{
				bool fileSelected = false;
				// The loop keeps asking for a file until a usable one is chosen or the browse
				// dialog is cancelled. browseButton_Click sets cancelFlag on cancel.
				while(!fileSelected && !cancelFlag)
				{
					bool isDataBaseFile = true;
					// The file counts as a database only if its name ends in "mdb", compared
					// case-insensitively.
					if(!myFileName.ToLower().EndsWith("mdb"))
					{
						isDataBaseFile = false;
					}
					// The source must not be the live database, not be the bare data folder and
					// not be empty. It must also end in "mdb" before it is accepted.
					if(myDataPath+targetDataBaseFile!=sourceDataBaseFile && sourceDataBaseFile!=myDataPath && sourceDataBaseFile!="")
					{
						if(isDataBaseFile)
						{
							fileSelected = true;
						}
					}
					if(!fileSelected)
					{
						// PerformClick runs browseButton_Click synchronously, which updates
						// myFileName and sourceDataBaseFile or sets cancelFlag before the loop
						// tests again.
						browseButton.PerformClick();
					}
				}
				if(fileSelected && !cancelFlag)
				{
					Cursor.Current = Cursors.WaitCursor;
					myStatus = new StatusForm();
					myStatus.Show();
					myStatus.Message = "Restoring Addresses";
					myStatus.ProgressMinValue = 0;
					myStatus.RestoreBarMax = restoreBarMax;
					myStatus.RestoreBarMin = restoreBarMin;
					myStatus.Refresh();
					OleDbConnection sourceConnection = new OleDbConnection();
					sourceConnection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Password=\"\";User ID=Admin;Data Source="+sourceDataBaseFile+";Mode=Share Deny None;Extended Properties=\"\";Jet OLEDB:System database=\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";
					string selectString = "SELECT * FROM addressStatus";
					DataSet sourceDataSet = new DataSet();
					sourceDataSet.Tables.Add("addressStatus");
					OleDbCommand selectCommand = new OleDbCommand(selectString,sourceConnection);
					OleDbDataAdapter sourceAdapter = new OleDbDataAdapter(selectCommand);
					try
					{
						myStatus.RestoreBarCurrent = 10;
						myStatus.Refresh();
						sourceConnection.Open();
						sourceAdapter.Fill(sourceDataSet,"addressStatus");
						sourceConnection.Close();
						// A source addressStatus table with fewer than 14 columns gets each
						// missing column from the myRepairDataSet schema, with that schema's
						// default value. The merge reads every column by name, and without these
						// columns every row of such a file would throw and be skipped.
						if(sourceDataSet.Tables["addressStatus"].Columns.Count<14)
						{
							myRepairDataSet repairDataSet = new myRepairDataSet();
							foreach(DataColumn column in repairDataSet.Tables["addressStatus"].Columns)
							{
								if(!sourceDataSet.Tables["addressStatus"].Columns.Contains(column.ColumnName))
								{
									DataColumn newColumn = new DataColumn(column.ColumnName,column.DataType);
									newColumn.DefaultValue = column.DefaultValue;
									sourceDataSet.Tables["addressStatus"].Columns.Add(newColumn);
								}
							}
						}
						myStatus.RestoreBarCurrent = 25;
						myStatus.Refresh();
						// The bool this returns is ignored here. Row-level problems only show up
						// through its own message boxes.
						checkAddressTable(sourceDataSet,targetDataBaseFile);
						myStatus.RestoreBarCurrent = 65;

						sourceDataSet = new DataSet();
						selectString = "SELECT * FROM serversTable";
						sourceDataSet.Tables.Add("serversTable");
						selectCommand = new OleDbCommand(selectString,sourceConnection);
						sourceAdapter = new OleDbDataAdapter(selectCommand);
						sourceConnection.Open();
						// The table is filled as "serversTable", but checkServersTable reads
						// "ServersTable". DataSet table lookup falls back to a case-insensitive
						// match when only one table fits.
						sourceAdapter.Fill(sourceDataSet,"serversTable");
						sourceConnection.Close();
						myStatus.RestoreBarCurrent = 70;
						myStatus.Refresh();
						checkServersTable(sourceDataSet,targetDataBaseFile);
						myStatus.RestoreBarCurrent = 85;
						myStatus.Refresh();

						sourceDataSet = new DataSet();
						selectString = "SELECT * FROM secretTable";
						sourceDataSet.Tables.Add("secretTable");
						selectCommand = new OleDbCommand(selectString,sourceConnection);
						sourceAdapter = new OleDbDataAdapter(selectCommand);
						sourceConnection.Open();
						sourceAdapter.Fill(sourceDataSet,"secretTable");
						sourceConnection.Close();
						checkSecretsTable(sourceDataSet,targetDataBaseFile);
						myStatus.RestoreBarCurrent = 98;
						myStatus.Refresh();

						// Settings are filled into the typed settings dataset rather than a plain
						// DataSet like the tables above.
						mySettingsDataSet settingsDataSet = new mySettingsDataSet();
						selectString = "SELECT * FROM settings";
						selectCommand = new OleDbCommand(selectString,sourceConnection);
						sourceAdapter = new OleDbDataAdapter(selectCommand);
						sourceConnection.Open();
						sourceAdapter.Fill(settingsDataSet,"settings");
						sourceConnection.Close();
						checkSettingsTable(settingsDataSet,targetDataBaseFile);
						myStatus.RestoreBarCurrent = 100;
						myStatus.Refresh();
						// autoRestoreFlag suppresses the completion message for one restore only,
						// because it is cleared here.
						if(!autoRestoreFlag)
						{
							MessageBox.Show("DataBase Restore Complete");
						}
						else
						{
							autoRestoreFlag = false;
						}
						// The flag is cleared before the repair click, so the repair's check
						// methods take their non-restore adapter branches.
						restoreDataBaseFlag = false;
						repairButton.PerformClick();
					}
					catch(Exception ex)
					{
						// Any failure after the status form opened ends the restore here. Tables
						// already merged stay written to the target.
						sourceConnection.Close();
						MessageBox.Show("Error = "+ex.Message);
					}
				}
				else
				{
					MessageBox.Show("File selected is incorrect or \r\nyou need to select a file to restore first");
				}
			}
			catch(Exception)
			{
			}
			finally
			{
				// The finally block closes whatever status form myStatus holds, including one
				// created by checkAddressTable.
				if(myStatus!=null)
				{
					myStatus.Close();
				}
			}
			restoreDataBaseFlag = false;
		}

		private void browseButton_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openDialog = new OpenFileDialog();
			openDialog.InitialDirectory = myDataPath;
			openDialog.Filter = "DataBase Files (*.mdb)|*.mdb";
			openDialog.FilterIndex = 1;
			openDialog.RestoreDirectory = true;
			// Accepting the dialog sets both the name tested for the .mdb ending and the path used
			// as the restore source.
			if(openDialog.ShowDialog()==DialogResult.OK)
			{
				myFileName = openDialog.FileName;
				sourceDataBaseFile = myFileName;
				fileNameLabel.Text = "File: "+myFileName;
				browseLabel.Hide();
				fileNameLabel.Visible = true;
				return;
			}
			// Reaching here means the dialog was cancelled, which ends the restore loop.
			cancelFlag = true;
		}

		private void helpMenuItem_Click(object sender, System.EventArgs e)
		{
			// The program folder is everything in myDataPath before the first "Data". For example,
			// a data path of C:\App\Data\ gives C:\App\. A path without "Data" makes IndexOf
			// return -1, and Substring throws.
			string programPath = myDataPath.Substring(0,myDataPath.IndexOf("Data"));
			ProcessStartInfo helpInfo = new ProcessStartInfo();
			helpInfo.FileName = programPath+"HelpFiles.chm";
			helpInfo.WorkingDirectory = programPath;
			Process.Start(helpInfo);
		}

		private void checkFileNameButton_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			checkInvalidFileNames();
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Reads addressStatus from the live knockitV2.mdb and merges it into targetDataBaseFile.
		/// Exceptions from opening or filling go to the caller.
		/// </summary>
		private bool checkAddressTable()
		{
			bool checkResult = true;
			myRepairConnection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Password=\"\";User ID=Admin;Data Source="+myDataPath+"knockitV2.mdb;Mode=Share Deny None;Extended Properties=\"\";Jet OLEDB:System database=\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";
			string selectString = "SELECT * FROM addressStatus";
			DataSet addressDataSet = new DataSet();
			addressDataSet.Tables.Add("addressStatus");
			OleDbCommand selectCommand = new OleDbCommand(selectString,myRepairConnection);
			OleDbDataAdapter addressAdapter = new OleDbDataAdapter(selectCommand);
			myRepairConnection.Open();
			addressAdapter.Fill(addressDataSet,"addressStatus");
			myRepairConnection.Close();
			// The source column count is kept in a field before any missing columns are added, so
			// it reflects the file as read.
			myColumnCount = addressDataSet.Tables["addressStatus"].Columns.Count;
			if(myColumnCount<14)
			{
				myRepairDataSet repairDataSet = new myRepairDataSet();
				foreach(DataColumn column in repairDataSet.Tables["addressStatus"].Columns)
				{
					if(!addressDataSet.Tables["addressStatus"].Columns.Contains(column.ColumnName))
					{
						DataColumn newColumn = new DataColumn(column.ColumnName,column.DataType);
						newColumn.DefaultValue = column.DefaultValue;
						addressDataSet.Tables["addressStatus"].Columns.Add(newColumn);
					}
				}
			}
			checkResult = checkAddressTable(addressDataSet,targetDataBaseFile);
			return(checkResult);
		}

		/// <summary>
		/// Merges source address rows into the target file. It loads the target's current rows into
		/// myTempAddressDataSet1, adds only addresses not already present, and writes the added
		/// rows through the adapter. Rows already in the target are left unchanged, unlike in
		/// checkServersTable.
		/// </summary>
		private bool checkAddressTable(DataSet myDataSet, string myFileName)
		{
			bool checkResult = true;
			string emailAddress = "";
			string emailName = "";
			string knockDelete = "";
			string name = "";
			string server = "";
			string subject = "";
			DateTime firstReceivedDate = DateTime.Today;
			DateTime lastReceivedDate = DateTime.Today;
			int numMessagesReceived = 1;
			int status = 300;
			string returnPath = "";
			string lastServer = "";
			string ipAddresses = "none";
			// myFileName is joined to myDataPath here, so it must be a bare file name, not a full
			// path.
			myTempConnection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Password=\"\";User ID=Admin;Data Source="+myDataPath+myFileName+";Mode=Share Deny None;Extended Properties=\"\";Jet OLEDB:System database=\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=True;Jet OLEDB:Compact Without Replica Repair=True;Jet OLEDB:SFP=False";
			// The shared dataset is cleared so rows from an earlier run are not treated as already
			// present or written again.
			myTempAddressDataSet1.Clear();
			myTempConnection.Open();
			int recordCount;
			// The flag picks which adapter fills and later updates the target rows. Both run on
			// whatever connection those adapters hold.
			if(!restoreDataBaseFlag)
			{
				recordCount = myTempAddressAdapter.Fill(myTempAddressDataSet1);
			}
			else
			{
				recordCount = myTargetAddressAdapter.Fill(myTempAddressDataSet1);
			}
			myTempConnection.Close();
			IEnumerator rowEnumerator = myDataSet.Tables["addressStatus"].Rows.GetEnumerator();
			int rowNumber = 0;
			int errorCount = 0;
			recordCount = 0;
			// A status form left from the restore is reused. A new one is made only when none
			// exists.
			if(myStatus==null)
			{
				myStatus = new StatusForm();
			}
			myStatus.Show();
			if(restoreDataBaseFlag)
			{
				myStatus.Message = "Restoring Previous Database";
			}
			else
			{
				myStatus.Message = "Verifying All Database entries";
			}
			myStatus.ProgressMinValue = 0;
			myStatus.ProgressMaxValue = myDataSet.Tables["addressStatus"].Rows.Count;
			while(rowEnumerator.MoveNext())
			{
				try
				{
					recordCount++;
					rowNumber++;
					myStatus.ProgressCurrentValue = rowNumber;
					myStatus.Refresh();
					DataRow sourceRow = (DataRow)rowEnumerator.Current;
					// The cast throws for a null address. The outer catch then skips that row
					// silently, before the DBNull test below is reached.
					statusBox.Text = rowNumber+"  "+(string)sourceRow["emailAddress"];
					statusBox.Refresh();
					if(sourceRow["emailAddress"]!=DBNull.Value && sourceRow["emailAddress"]!=null)
					{
						emailAddress = checkString((string)sourceRow["emailAddress"],150);
						try
						{
							// Find looks up the table's primary key. A match means the address is
							// already in the target, and the source row is dropped.
							if(myTempAddressDataSet1.Tables["addressStatus"].Rows.Find(emailAddress)==null)
							{
								// emailName has no DBNull test, so a null here throws. The row is
								// counted in errorCount and skipped.
								emailName = checkString((string)sourceRow["emailName"],64);
								if(sourceRow["name"]!=DBNull.Value)
									name = checkString((string)sourceRow["name"],50);
								else
									name = "none";
								if(sourceRow["server"]!=DBNull.Value)
									server = checkString((string)sourceRow["server"],64);
								else
									server = "none";
								if(sourceRow["subject"]!=DBNull.Value)
									subject = checkString((string)sourceRow["subject"],245);
								else
									subject = "none";
								if(sourceRow["knockDelete"]!=DBNull.Value)
									knockDelete = checkString((string)sourceRow["knockDelete"],50);
								else
									knockDelete = "none";
								// The casts assume Int32 and DateTime columns. A value of another
								// type throws and the row is counted as an error.
								if(sourceRow["numMessagesReceived"]!=DBNull.Value)
									numMessagesReceived = (int)sourceRow["numMessagesReceived"];
								else
									numMessagesReceived = 1;
								if(sourceRow["status"]!=DBNull.Value)
									status = (int)sourceRow["status"];
								else
									status = 300;
								if(sourceRow["firstReceivedDate"]!=DBNull.Value)
									firstReceivedDate = checkDate((DateTime)sourceRow["firstReceivedDate"]);
								else
									firstReceivedDate = DateTime.Today;
								if(sourceRow["lastReceivedDate"]!=DBNull.Value)
									lastReceivedDate = checkDate((DateTime)sourceRow["lastReceivedDate"]);
								else
									lastReceivedDate = DateTime.Today;
								if(sourceRow["lastServer"]!=DBNull.Value)
									lastServer = checkString((string)sourceRow["lastServer"],64);
								else
									lastServer = "none";
								if(sourceRow["returnPath"]!=DBNull.Value)
									returnPath = checkString((string)sourceRow["returnPath"],100);
								else
									returnPath = "none";
								// IP lists are deduplicated and pruned first. A list that ends up
								// empty becomes "none".
								if(sourceRow["ipAddresses"]!=DBNull.Value)
									ipAddresses = checkString(checkIpAddresses((string)sourceRow["ipAddresses"]),100);
								else
									ipAddresses = "none";
								DataRow newRow = myTempAddressDataSet1.Tables["addressStatus"].NewRow();
								newRow["emailAddress"] = emailAddress;
								newRow["emailName"] = emailName;
								newRow["name"] = name;
								newRow["server"] = server;
								newRow["knockDelete"] = knockDelete;
								newRow["numMessagesReceived"] = numMessagesReceived;
								newRow["status"] = status;
								newRow["subject"] = subject;
								newRow["firstReceivedDate"] = firstReceivedDate;
								newRow["lastReceivedDate"] = lastReceivedDate;
								newRow["lastServer"] = lastServer;
								newRow["returnPath"] = returnPath;
								newRow["ipAddresses"] = ipAddresses;
								try
								{
									// A row that still breaks a table constraint is dropped
									// without notice.
									myTempAddressDataSet1.Tables["addressStatus"].Rows.Add(newRow);
								}
								catch(Exception)
								{
								}
							}
						}
						catch(Exception)
						{
							errorCount++;
						}
					}
				}
				catch(Exception)
				{
				}
			}
			statusBox.Text = "Saving Data it may take a minute\r\nPlease be patient";
			statusBox.Refresh();
			try
			{
				// GetChanges returns null when no rows were added, and the method then returns
				// true without touching the file.
				DataSet changedDataSet = myTempAddressDataSet1.GetChanges();
				if(changedDataSet!=null)
				{
					DataTable changedTable = changedDataSet.Tables[0];
					statusBox.Text = "Updateing "+changedTable.Rows.Count+" records";
					// Only rows with a RowError block the update. In that case nothing is written,
					// and every error text is shown at once.
					DataRow[] errorRows = changedTable.GetErrors();
					if(errorRows.Length==0)
					{
						myTempConnection.Open();
						if(!restoreDataBaseFlag)
						{
							// recordCount is the number of rows the adapter wrote. It is reset
							// right after and is not returned.
							recordCount = myTempAddressAdapter.Update(changedDataSet,"addressStatus");
						}
						else
						{
							recordCount = myTargetAddressAdapter.Update(changedDataSet,"addressStatus");
						}
						myTempConnection.Close();
						recordCount = 0;
					}
					else
					{
						string errorString = "";
						foreach(DataRow errorRow in errorRows)
						{
							recordCount++;
							foreach(DataColumn errorColumn in errorRow.GetColumnsInError())
							{
								errorString = errorString+errorRow.GetColumnError(errorColumn)+"\n";
							}
						}
						MessageBox.Show("Errors in data: "+errorString," Please Fix ",MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
				}
				// Column errors surface only through their message box or skipped rows.
				checkResult = true;
			}
			catch(Exception ex)
			{
				// A failed update is shown, and the result tells the repair to go no further.
				checkResult = false;
				MessageBox.Show("Error saving addresses error = "+ex.Message);
			}
			finally
			{
				myTempConnection.Close();
			}
			return(checkResult);
		}

		/// <summary>
		/// Removes short and duplicate entries from a space separated list of IP addresses.
		/// </summary>
		private string checkIpAddresses(string myIpString)
		{
			// An empty input skips all splitting and ends as "none".
			string result = "";
			if(myIpString.Length>0)
			{
				Hashtable uniqueAddresses = new Hashtable();
				// Splitting on single spaces turns runs of spaces into empty entries, and the
				// length test then drops them.
				string[] addresses = myIpString.Split(new char[]{' '});
				for(int i=0;i<addresses.Length;i++)
				{
					// After trimming, an entry must be longer than 10 characters to be kept. An
					// 8-character entry is dropped and a 12-character one is kept. The Hashtable
					// removes repeats.
					if(addresses[i].Trim().Length>10 && !uniqueAddresses.Contains(addresses[i].Trim()))
					{
						uniqueAddresses.Add(addresses[i].Trim(),1);
					}
				}
				IDictionaryEnumerator addressEnumerator = uniqueAddresses.GetEnumerator();
				while(addressEnumerator.MoveNext())
				{
					// The output follows the Hashtable's enumeration order, not the input order.
					// The trailing space is trimmed on return.
					result = result+addressEnumerator.Key.ToString()+' ';
				}
			}
			if(result.Trim().Length==0)
			{
				result = "none";
			}
			return(result.Trim());
		}

		private void checkServersTable()
		{
			// A connection's ConnectionString cannot be changed while it is open, so it is closed
			// first.
			myRepairConnection.Close();
			myRepairConnection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Password=\"\";User ID=Admin;Data Source="+myDataPath+"knockitV2.mdb;Mode=Share Deny None;Extended Properties=\"\";Jet OLEDB:System database=\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";
			myServersDataSet1.Clear();
			myRepairConnection.Open();
			myServersAdapter.Fill(myServersDataSet1);
			myRepairConnection.Close();
			// The servers read from the live file are merged into targetDataBaseFile.
			checkServersTable(myServersDataSet1,targetDataBaseFile);
		}

		/// <summary>
		/// Merges source server rows into the target file. New servers are added, and servers
		/// already present are overwritten with the source's server, status and listServ values.
		/// </summary>
		private void checkServersTable(DataSet myDataSet, string myFileName)
		{
			// A name with no backslash, or one only at the start, is treated as a bare file name
			// and prefixed with myDataPath. For example, knockitV2.mdb becomes myDataPath plus
			// knockitV2.mdb. A full path such as a restore source is used as given.
			if(myFileName.IndexOf("\\")<=0)
			{
				myFileName = myDataPath+myFileName;
			}
			if(myTempConnection!=null)
			{
				myTempConnection.Close();
			}
			myTempConnection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Password=\"\";User ID=Admin;Data Source="+myFileName+";Mode=Share Deny None;Extended Properties=\"\";Jet OLEDB:System database=\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";
			// A fresh typed dataset is used on each call, so the Clear on the next line has
			// nothing to remove.
			myTempServersDataSet tempServersDataSet = new myTempServersDataSet();
			tempServersDataSet.Clear();
			myTempConnection.Open();
			int recordCount;
			if(!restoreDataBaseFlag)
			{
				recordCount = myTempServersAdapter.Fill(tempServersDataSet);
			}
			else
			{
				recordCount = myServersAdapter.Fill(tempServersDataSet);
			}
			myTempConnection.Close();
			// Either casing of the table name resolves, because DataSet lookup falls back to a
			// case-insensitive match.
			IEnumerator rowEnumerator = myDataSet.Tables["ServersTable"].Rows.GetEnumerator();
			int rowNumber = 0;
			int errorCount = 0;
			recordCount = 0;
			while(rowEnumerator.MoveNext())
			{
				rowNumber++;
				DataRow sourceRow = (DataRow)rowEnumerator.Current;
				// This cast is outside the per-row try. A null Server ends the whole method with
				// an exception for the caller to handle.
				statusBox.Text = rowNumber+"  "+(string)sourceRow["Server"];
				statusBox.Refresh();
				try
				{
					// Find uses the typed table's primary key to decide between insert and
					// overwrite.
					DataRow foundRow = tempServersDataSet.Tables["ServersTable"].Rows.Find((string)sourceRow["Server"]);
					if(foundRow==null)
					{
						DataRow newRow = tempServersDataSet.Tables["ServersTable"].NewRow();
						newRow["server"] = checkString((string)sourceRow["server"],64);
						newRow["status"] = checkString((string)sourceRow["status"],50);
						newRow["listServ"] = (bool)sourceRow["listServ"];
						tempServersDataSet.Tables["ServersTable"].Rows.Add(newRow);
					}
					else
					{
						foundRow["server"] = checkString((string)sourceRow["server"],64);
						foundRow["status"] = checkString((string)sourceRow["status"],50);
						foundRow["listServ"] = (bool)sourceRow["listServ"];
					}
				}
				catch(Exception)
				{
					// Failed rows are only counted. Neither the count nor the rows are reported.
					errorCount++;
				}
			}
			// Update is skipped when any row has errors. A failed update goes to the caller, which
			// shows it.
			try
			{
				// GetChanges holds both added and modified rows here, so overwritten servers are
				// written too.
				DataSet changedDataSet = tempServersDataSet.GetChanges();
				if(changedDataSet!=null)
				{
					DataTable changedTable = changedDataSet.Tables[0];
					DataRow[] errorRows = changedTable.GetErrors();
					if(errorRows.Length==0)
					{
						myTempConnection.Open();
						if(!restoreDataBaseFlag)
						{
							recordCount = myTempServersAdapter.Update(changedDataSet,"ServersTable");
						}
						else
						{
							recordCount = myServersAdapter.Update(changedDataSet,"ServersTable");
						}
						myTempConnection.Close();
						recordCount = 0;
					}
					else
					{
						string errorString = "";
						foreach(DataRow errorRow in errorRows)
						{
							recordCount++;
							foreach(DataColumn errorColumn in errorRow.GetColumnsInError())
							{
								errorString = errorString+errorRow.GetColumnError(errorColumn)+"\n";
							}
						}
						MessageBox.Show("Errors in data: "+errorString," Please Fix ",MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
				}
			}
			finally
			{
				// With no catch block, an update failure still closes the connection and then
				// reaches the caller.
				myTempConnection.Close();
			}
		}

		/// <summary>
		/// Reads secretTable from the live knockitV2.mdb into mySecretsDataSet1 and hands it to the
		/// overload with targetDataBaseFile.
		/// </summary>
		private void checkSecretsTable()
		{
			myRepairConnection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Password=\"\";User ID=Admin;Data Source="+myDataPath+"knockitV2.mdb;Mode=Share Deny None;Extended Properties=\"\";Jet OLEDB:System database=\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";
			// The shared dataset is cleared so rows from an earlier fill are not passed on twice.
			mySecretsDataSet1.Clear();
			myRepairConnection.Open();
			mySecretsAdapter.Fill(mySecretsDataSet1);
			myRepairConnection.Close();
			checkSecretsTable(mySecretsDataSet1,targetDataBaseFile);
		}
	}
}
