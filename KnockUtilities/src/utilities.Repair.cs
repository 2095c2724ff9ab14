/*
 * Checks and rewrites the tables of the program's Jet database in one of two ways: it repairs the
 * live file into a temporary copy, or it restores the live file from a backup. fixButton_Click
 * creates the temp file, checks the address, servers, secrets and settings tables in that order,
 * saves the files and then empties the Relay and Retry message folders. autoRestore reads each
 * table from knockitV2Bak.mdb into a DataSet and hands it to the overloads that take a DataSet and
 * a file name. Those overloads copy cleaned values into the target and write back only the changed
 * rows. restoreDataBaseFlag is state they share: it decides whether they fill and update through
 * the temp adapters or the main ones, and autoRestore clears it before it clicks repairButton.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Remoting;
using System.Data.OleDb;
using System.Drawing.Printing;
using System.Data.SqlClient;
namespace KnockUtilities
{
	public partial class utilities : System.Windows.Forms.Form
	{
		#region variables
		/// <summary>
		/// Static start switches, read in utilities_Shown to choose between autoRestore and
		/// fixDbErrors; autoRestore clears restoreDefault when it finishes.
		/// </summary>
		private static bool restoreDefault=false;
		private static bool fixErrors=false;
		/// <summary>
		/// Folder prefix joined straight onto file names with no separator added, so it has to end
		/// in one for paths such as myDataPath + knockitV2.mdb to be valid.
		/// </summary>
		private string myDataPath;
		/// <summary>
		/// File the check methods write into: fixButton_Click changes it to temp.mdb and
		/// autoRestore sets it back to knockitV2.mdb.
		/// </summary>
		private string targetDataBaseFile="knockitV2.mdb";
		private string sourceDataBaseFile="";
		private string myFileName="";
		/// <summary>
		/// When true, the check methods fill and update through mySecretsAdapter and
		/// mySettingsAdapter; when false, through the temp adapters.
		/// </summary>
		private bool restoreDataBaseFlag=false;
		private bool cancelFlag=false;
		/// <summary>
		/// Set by autoRestore so that its completion message box is skipped; the restore clears it
		/// again once all tables are done.
		/// </summary>
		private bool autoRestoreFlag=false;
		private StatusForm myStatus;
		/// <summary>
		/// Range handed to the status form's progress bar during a restore; the restore steps set
		/// RestoreBarCurrent between these bounds.
		/// </summary>
		private int restoreBarMax=100;
		private int restoreBarMin=0;
		private int myColumnCount;
		#endregion
		#region checkTables
		/// <summary>
		/// Merges the secret rows of myDataSet into the target file's secret table, matching rows
		/// on the secret text. It first fills a typed temp data set from the target. Then, for each
		/// source row, it updates the matching row or adds a new one, passing strings through
		/// checkString and dates through checkDate. A row whose cast or copy throws is counted and
		/// skipped, so one bad row does not stop the rest.
		/// </summary>
		private void checkSecretsTable(DataSet myDataSet,string myFileName)
		{
			//Set up target table adapter and fill table
			myTempConnection.ConnectionString="Provider=Microsoft.Jet.OLEDB.4.0;Password=\"\";User ID=Admin;Data Source=" +
				myDataPath + myFileName + ";Mode=Share Deny None;Extended Properties=\"\";Jet OLEDB:System database="+
				"\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database"+
				" Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New "+
                "Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:"+
				"Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";

			// Rows.Find below needs a primary key on this table, and that key has to come from
			// this typed data set's schema.
			myTempSecretsDataSet myTempDataSet=new myTempSecretsDataSet();
			myTempConnection.Open();
			int recordCount;
			// restoreDataBaseFlag picks the adapter: the temp secrets adapter during a repair, the
			// main secrets adapter during a restore.
			if(restoreDataBaseFlag==false)
			{
				recordCount=myTempSecretsAdapter.Fill(myTempDataSet);
			}
			else
			{
				recordCount=mySecretsAdapter.Fill(myTempDataSet);
			}
			myTempConnection.Close();
			int currentCheck=0;
			int errorCount=0;

			// DataTableCollection name lookup is case-insensitive when only one table matches,
			// which is why SecretTable and secretTable reach the same table here and below.
			IEnumerator myEnum=myDataSet.Tables["SecretTable"].Rows.GetEnumerator();
			recordCount=0;
			while(myEnum.MoveNext()==true)
			{
				currentCheck++;
				DataRow myRow=(DataRow)myEnum.Current;
				// Shows a running count and the secret being checked; Refresh repaints the box at
				// once because the loop runs on the UI thread without yielding.
				this.statusBox.Text=currentCheck.ToString() + "  " +(string) myRow["Secret"];
				this.statusBox.Refresh();
				try
				{
					try
					{
						//ok got a row see if there is a problem with it

						DataRow secretRow=myTempDataSet.Tables["secretTable"].Rows.Find(myRow["secret"]);
						// No target row holds this secret, so a new row is built from the cleaned
						// source values; otherwise the existing row is overwritten field by field.
						if(secretRow==null)
						{
							DataRow newRow=myTempDataSet.Tables["SecretTable"].NewRow();	
							//check for problems and use a default value if it is corrupt
							newRow["secret"]=checkString((string) myRow["secret"],100);
							// count, days and select are copied with plain casts and no cleaning;
							// a null or wrongly typed value throws and lands in the inner catch,
							// skipping the row.
							newRow["count"]=(int) myRow["count"];
							newRow["days"]=(int) myRow["days"];
							newRow["created"]=checkDate((DateTime)myRow["created"]);
							newRow["select"]=(bool) myRow["select"];
							myTempDataSet.Tables["SecretTable"].Rows.Add(newRow);
					
						}
						else
						{
	                        secretRow["secret"] = checkString((string) myRow["secret"],100);
							secretRow["count"]=(int) myRow["count"];
							secretRow["days"]=(int) myRow["days"];
							secretRow["created"]=checkDate((DateTime)myRow["created"]);
							secretRow["select"]=(bool) myRow["select"];
						}
					}
					catch(Exception)
					{
						//yeah yeah gotta catch them all
						errorCount++;
					}
				}
				catch(System.Exception myMessage)
				{
					MessageBox.Show(myMessage.Message);
				}
			}
			// A failed update goes to the caller, which shows it.
			try
			{
				// GetChanges returns null when no row was added or modified, and then nothing is
				// written.
				DataSet myChangesSet=myTempDataSet.GetChanges();

				if(myChangesSet!=null)
				{
					// Only the first table of the change set is checked for row errors before the
					// update.
					DataTable myErrTable=myChangesSet.Tables[0];
					DataRow[] myErrors=myErrTable.GetErrors();
					// With no row errors, the change set is written through the adapter chosen by
					// the same flag as the fill, so rows go back through the adapter that read
					// them.
					if(myErrors.Length==0)
					{
						myTempConnection.Open();
						if(restoreDataBaseFlag==false)
						{
							recordCount=myTempSecretsAdapter.Update(myChangesSet,"SecretTable");
						}
						else
						{
							recordCount=mySecretsAdapter.Update(myChangesSet,"SecretTable");
						}
						myTempConnection.Close();
						recordCount=0;
					}
					else
					{
						// Otherwise every column error of every failing row is joined with line
						// breaks into one message, and no update is made.
						string myErrString="";
						foreach(DataRow myRow in myErrors)
						{
							recordCount++;
							foreach(DataColumn myColumn in myRow.GetColumnsInError())
							{
								myErrString+= myRow.GetColumnError(myColumn) + "\n";
							}
						}
						MessageBox.Show("Errors in data: " + myErrString," Please Fix ",MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
				}
			}
			finally
			{
				// Closes the connection even when Update throws; the exception itself still goes
				// to the caller.
				myTempConnection.Close();
			}

		}
		/// <summary>
		/// Copies the settings row with key 1 from myDataSet onto row 1 of the target file's
		/// settings table. Each string is cut to its column length with checkString, and each date
		/// loses its time through checkDate. If the target has no row 1, the user is told and no
		/// values are copied. If the source has no row 1, the first field read throws and the
		/// exception goes to the caller.
		/// </summary>
		private void checkSettingsTable(mySettingsDataSet myDataSet,string fileName)
		{
			myTempConnection.ConnectionString="Provider=Microsoft.Jet.OLEDB.4.0;Password=\"\";User ID=Admin;Data Source=" +
				myDataPath + fileName + ";Mode=Share Deny None;Extended Properties=\"\";Jet OLEDB:System database="+
				"\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database"+
				" Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New "+
                "Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:"+
				"Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";

			//Set up target table adapter and fill table

			myTempConnection.Open();
			int recordCount;
			if(restoreDataBaseFlag==false)
			{
				// myTempSettingsDataSet1 is a field, so rows from an earlier call stay in it; Fill
				// merges the file's rows into it by primary key.
				recordCount=myTempSettingsAdapter.Fill(myTempSettingsDataSet1);
			}
			else
			{
				recordCount=mySettingsAdapter.Fill(myTempSettingsDataSet1);
			}
			myTempConnection.Close();
			// Find(1) looks the row up by primary key value 1, so both tables must keep their
			// settings in the row with that key.
			DataRow myRow=myDataSet.Tables["settings"].Rows.Find(1);
			DataRow targetRow=myTempSettingsDataSet1.Tables["Settings"].Rows.Find(1);
			if(targetRow!=null)
			{
				// Each number passed to checkString is the cut-off for that field; for example, a
				// 70-character username keeps its first 64 characters, then is trimmed again.
				targetRow["username"]=checkString((string) myRow["username"],64);
				targetRow["password"]=checkString((string) myRow["password"],50);
				targetRow["popServer"]=checkString((string) myRow["popServer"],64);
				targetRow["smtpServer"]=checkString((string) myRow["smtpServer"],64);
				targetRow["emailAddress"]=checkString((string) myRow["emailAddress"],150);
				// Numbers and flags are copied with plain casts, so a null in the source throws
				// here and ends the method before anything is saved.
				targetRow["popPort"]=(int) myRow["popPort"];
				targetRow["smtpPort"]=(int) myRow["smtpPort"];
				targetRow["sendEmailRecievedMessage"] =(bool) myRow["sendEmailRecievedMessage"];
				targetRow["sendKnockItTagLine"] =(bool) myRow["sendKnockItTagLine"];
				targetRow["allowCodedSubject"]=(bool) myRow["allowCodedSubject"];
				targetRow["secretSubjectCode"]=checkString((string) myRow["secretSubjectCode"],100);
				targetRow["secretCodeDays"]=(int) myRow["secretCodeDays"];
				targetRow["deleteOldCheck"]=(bool) myRow["deleteOldCheck"];
				targetRow["deniedAddressDays"]=(int) myRow["deniedAddressDays"];
				targetRow["pendingEmailDays"]=(int) myRow["pendingEmailDays"];
				targetRow["trialInstallDate"]=checkDate((DateTime) myRow["trialInstallDate"]);
				targetRow["lastCheckDate"]=checkDate((DateTime) myRow["lastCheckDate"]);
				targetRow["myEmailNotification"]=checkString((string) myRow["myEmailNotification"],255);
				targetRow["knockItTagLine"]=checkString((string) myRow["knockItTagLine"],255);
				targetRow["subjectText"]=checkString((string) myRow["subjectText"],250);
				targetRow["deniedDays"]=(int) myRow["deniedDays"];
				targetRow["registered"]=(bool) myRow["registered"];
				targetRow["registeredDate"]=checkDate((DateTime) myRow["registeredDate"]);
				targetRow["registrationCode"]=checkString((string) myRow["registrationCode"],50);

			}
			else
			{
				MessageBox.Show("Major error in your database");
			}
	
			// A failed update goes to the caller, which shows it.
			try
			{
				// Same write-back as checkSecretsTable: only changed rows are saved, and only when
				// the first changed table holds no row errors.
				DataSet myChangesSet=myTempSettingsDataSet1.GetChanges();
				if(myChangesSet!=null)
				{
					DataTable myErrTable=myChangesSet.Tables[0];
					DataRow[] myErrors=myErrTable.GetErrors();
					if(myErrors.Length==0)
					{
						myTempConnection.Open();
						if(restoreDataBaseFlag==false)
						{
							recordCount=myTempSettingsAdapter.Update(myChangesSet,"Settings");
						}
						else
						{
							recordCount=mySettingsAdapter.Update(myChangesSet,"Settings");
						}

						myTempConnection.Close();
						recordCount=0;
					}
					else
					{
						string myErrString="";
						foreach(DataRow myRow2 in myErrors)
						{
							recordCount++;
							foreach(DataColumn myColumn in myRow2.GetColumnsInError())
							{
								myErrString+= myRow2.GetColumnError(myColumn) + "\n";
							}
						}
						MessageBox.Show("Errors in data: " + myErrString," Please Fix ",MessageBoxButtons.OK,MessageBoxIcon.Error);

					}
				}
			}
			finally
			{
				myTempConnection.Close();
			}
		}

		/// <summary>
		/// Repair-mode entry: loads the settings of the live knockitV2.mdb through the target
		/// connection into mySettingsDataSet1. It then merges them into targetDataBaseFile, which
		/// fixButton_Click sets to temp.mdb beforehand.
		/// </summary>
		private void checkSettingsTable()
		{
			myTargetConnection.ConnectionString="Provider=Microsoft.Jet.OLEDB.4.0;Password=\"\";User ID=Admin;Data Source=" +
				myDataPath + "knockitV2.mdb;Mode=Share Deny None;Extended Properties=\"\";Jet OLEDB:System database="+
				"\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database"+
				" Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New "+
                "Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:"+
				"Don't Copy Locale on Compact=False;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";
			myTargetConnection.Open();
			mySettingsAdapter.Fill(mySettingsDataSet1);
			myTargetConnection.Close();
			checkSettingsTable(mySettingsDataSet1,targetDataBaseFile);

		}
		#endregion 
		#region Utility Functions
		/// <summary>
		/// Returns myString trimmed, cut to at most length characters, trimmed again and stripped
		/// of double quotes, or none when it is null or blank. For example, "  hello world " with
		/// length 5 gives hello, and three spaces give none. Quotes are removed after the length
		/// test, so a value made only of quotes comes back empty rather than as none.
		/// </summary>
		private string checkString(string myString,int length)
		{
			string returnValue="none";
			
			if(myString!=null)
			{
				myString=myString.Trim();
				if(myString.Length>length)
				{
					myString=myString.Substring(0,length).Trim();
				}
				if(myString.Length>0)
				{
					returnValue =myString.Replace("\"","");
				}
			}
			return returnValue;
		}
		/// <summary>
		/// Drops the time of day by formatting the date as a short date string and parsing it back
		/// with the current culture, so a value at 14:05 comes back at midnight of the same day.
		/// </summary>
		private DateTime checkDate(DateTime myDate)
		{
			return Convert.ToDateTime(myDate.ToShortDateString());
		}
		#endregion
		#region Form Methods
		private void exitButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		/// <summary>
		/// Repair pass: copies the live tables into temp.mdb through the temp adapters, then
		/// saveDatabaseFiles writes the files. Each table step has its own catch, so a failure is
		/// reported and the next step still runs.
		/// </summary>
		private void fixButton_Click(object sender, System.EventArgs e)
		{
			restoreDataBaseFlag=false;
			restoreDefault=false;
			Cursor.Current=Cursors.WaitCursor;
			// myAdapter is pointed at the temp address adapter before any of the checks run.
			myAdapter=myTempAddressAdapter;
			targetDataBaseFile="temp.mdb";
			myStatus=new StatusForm();
			try
			{
				// Everything below runs only if the temp file could be created.
				bool createResult=createTempFile();
				if(createResult==true)
				{

					try
					{
						this.statusBox.Text="Checking Address Table";
                        myStatus.RestoreBarCurrent = 25;
						myStatus.Refresh();
						// The result of checkAddressTable gates the later steps; if it throws,
						// createResult keeps the true from createTempFile and the later steps
						// still run.
						createResult=checkAddressTable();
						this.statusBox.Text +="\r\nDone checking Address Table";
						myStatus.RestoreBarCurrent = 65;
                        myStatus.Refresh();
					}
					catch(System.Exception myException)
					{
						MessageBox.Show("2365 Error checking addresses error = "+ myException.Message);
					}
					if(createResult==true)
					{
						try
						{
							this.statusBox.Text="Checking Servers Table";
                            myStatus.RestoreBarCurrent = 80;
							myStatus.Refresh();
							checkServersTable();
						
							this.statusBox.Text +="\r\nDone checking Servers Table";
						}
						catch(System.Exception myException)
						{
							MessageBox.Show("2373 Error checking servers table error = "+ myException.Message);
						}
						try
						{
							this.statusBox.Text="checking Secrets Table";
                            myStatus.RestoreBarCurrent = 90;
							myStatus.Refresh();
							checkSecretsTable();
							this.statusBox.Text+="\r\nDone checking SecretsTable";
						}
						catch(System.Exception myException)
						{
							MessageBox.Show("2382 Error checking secrets table error = "+ myException.Message);

						}
						try
						{
							this.statusBox.Text="Checking Settings Table";
                            myStatus.RestoreBarCurrent = 98;
							myStatus.Refresh();
							checkSettingsTable();
							this.statusBox.Text+="Done checking Settings Table";
						}
						catch(System.Exception myException)
						{
							MessageBox.Show("2390 Error checking settings table error = "+ myException.Message);
						}
						try
						{
							this.statusBox.Text="Saving Databases";
							myStatus.Message="Saving Files";
                            myStatus.RestoreBarCurrent = 100;
							myStatus.Refresh();
							saveDatabaseFiles();
							// The status form is closed here only when saving succeeds.
							myStatus.Close();
							this.statusBox.Text+="\r\nDone Saving Databases";
						}
						catch(System.Exception myException)
						{
							MessageBox.Show("2398Error saving Database files error = "+ myException.Message);
						}
					} 
				} //end check result ==true
				else
				{
					MessageBox.Show("Error creating files");
				}
				this.statusBox.Text+="\r\nDone checking Database";
				Cursor.Current=Cursors.Default;
			} //end try...
			catch(System.Exception myException)
			{
				MessageBox.Show("2433 ku error = " + myException.Message);
			}
			finally
			{
				// Each connection is closed whichever step failed, so no connection stays open
				// after the pass.
				if(myTargetConnection!=null)
				{
					myTargetConnection.Close();
				}
				if(myTempConnection!=null)
				{
					myTempConnection.Close();
				}

                if (myRepairConnection != null) myRepairConnection.Close();


			}
			// Runs after the repair whether or not it succeeded, emptying the Relay and Retry
			// message folders.
			clearEmailFiles();
			MessageBox.Show("Done Verifying Database you may now exit","Done Verifying");

		}
		/// <summary>
		/// Restores the live knockitV2.mdb from knockitV2Bak.mdb in the data folder. Each table is
		/// read from the backup into a new DataSet and handed to its check method with
		/// restoreDataBaseFlag set, so the writes go through the main adapters. Afterwards the
		/// flags are cleared and repairButton is clicked.
		/// </summary>
		private void autoRestore()
		{
			restoreDataBaseFlag=true;
			targetDataBaseFile="knockitV2.mdb";
			sourceDataBaseFile=myDataPath + "knockitV2Bak.mdb";
			fileNameLabel.Text="File: " +  sourceDataBaseFile;
			fileNameLabel.Visible=true;
			browseLabel.Hide();
			this.Refresh();
			autoRestoreFlag=true;
			try
			{

				targetDataBaseFile="knockitV2.mdb";
				myFileName=myDataPath + "knockitV2Bak.mdb";
				string dataSource=myDataPath + targetDataBaseFile;
				sourceDataBaseFile=myFileName;
				try
				{
					bool validFile=true;
                
					// Only a source ending in mdb, in any letter case, is accepted; validFile
					// gates the whole restore below.
					if(sourceDataBaseFile.Substring(myFileName.Length-3).ToLower() !="mdb")
					{
						validFile=false;
					}
                    
					// With the fixed backup path set above, this holds when the path contains
					// knockitV2Bak.mdb after its first character, or when it differs from the
					// target file, the bare data folder and the empty string.
					if(sourceDataBaseFile.IndexOf("knockitV2Bak.mdb")>0 || (dataSource !=sourceDataBaseFile && sourceDataBaseFile!=myDataPath && sourceDataBaseFile!="") )
					{
						if(validFile)
						{
							Cursor.Current=Cursors.WaitCursor;
							myStatus = new StatusForm();
							myStatus.Show();
							myStatus.Message="Restoring Addresses";
							myStatus.ProgressMinValue=0;
							myStatus.RestoreBarMax=restoreBarMax;
							myStatus.RestoreBarMin=restoreBarMin;
							myStatus.Refresh();
							string selectString="";
					
							// A separate connection to the backup file; each read below opens it
							// and closes it around a single Fill.
							OleDbConnection myRestoreConnection = new OleDbConnection();
							//Set up a connection and a data adapter for the database that we are repairing
							myRestoreConnection.ConnectionString="Provider=Microsoft.Jet.OLEDB.4.0;Password=\"\";User ID=Admin;Data Source=" + 
								sourceDataBaseFile + ";Mode=Share Deny None;Extended Properties=\"\";Jet OLEDB:System database="+
								"\"\";Jet OLEDB:Registry Path=\"\";Jet OLEDB:Database Password=\"\";Jet OLEDB:Engine Type=5;Jet OLEDB:Database"+
								" Locking Mode=1;Jet OLEDB:Global Partial Bulk Ops=2;Jet OLEDB:Global Bulk Transactions=1;Jet OLEDB:New "+
								"Database Password=\"\";Jet OLEDB:Create System Database=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:"+
								"Don\'t Copy Locale on Compact=True;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:SFP=False";
							selectString=@"SELECT emailAddress, emailName, firstReceivedDate, ID, ipAddresses, knockDelete, lastReceivedDate, lastServer, name, numMessagesReceived, returnPath, server, status, subject FROM addressStatus";
							DataSet myDataSet = new DataSet();
							myDataSet.Tables.Add("addressStatus");
							OleDbCommand myRestoreCommand= new OleDbCommand(selectString, myRestoreConnection);
							OleDbDataAdapter myRestoreAdapter=new OleDbDataAdapter(myRestoreCommand);
						
							//Get the new address table and fill it
							myStatus.RestoreBarCurrent=10;
							myStatus.Refresh();
							myRestoreConnection.Open();
							myRestoreAdapter.Fill(myDataSet,"addressStatus");
							myRestoreConnection.Close();

							// When fewer than 14 columns come back, each column missing from the
							// addressStatus schema of myRepairDataSet is added with its type and
							// default value, so checkAddressTable sees the full set.
							if(myDataSet.Tables["addressStatus"].Columns.Count<14)
							{
								myRepairDataSet myRepairTable=new myRepairDataSet();
								foreach(DataColumn myColumn in myRepairTable.Tables["addressStatus"].Columns)
								{
							
									if(myDataSet.Tables["addressStatus"].Columns.Contains(myColumn.ColumnName)==false)
									{
										DataColumn newColumn=new DataColumn(myColumn.ColumnName,myColumn.DataType);
										newColumn.DefaultValue=myColumn.DefaultValue;
										myDataSet.Tables["addressStatus"].Columns.Add(newColumn);
									}
								}
							} //end if 
							myStatus.RestoreBarCurrent=25;
							myStatus.Refresh();
							checkAddressTable(myDataSet,targetDataBaseFile);
							myStatus.RestoreBarCurrent=65;
							//Now Repair Servers Table
							myDataSet=new DataSet();
							selectString=@"SELECT * FROM serversTable";
							myDataSet.Tables.Add("serversTable");
							myRestoreCommand= new OleDbCommand(selectString, myRestoreConnection);
							myRestoreAdapter=new OleDbDataAdapter(myRestoreCommand);
							myRestoreConnection.Open();
							myRestoreAdapter.Fill(myDataSet,"serversTable");
							myRestoreConnection.Close();
							myStatus.RestoreBarCurrent=70;
							myStatus.Refresh();
							checkServersTable(myDataSet,targetDataBaseFile);
							myStatus.RestoreBarCurrent=85;
							myStatus.Refresh();
							myDataSet=new DataSet();
							selectString=@"SELECT * FROM secretTable";
							myDataSet.Tables.Add("secretTable");
							myRestoreCommand= new OleDbCommand(selectString,myRestoreConnection);
							myRestoreAdapter=new OleDbDataAdapter(myRestoreCommand);
							myRestoreConnection.Open();
							myRestoreAdapter.Fill(myDataSet,"secretTable");
							myRestoreConnection.Close();
							checkSecretsTable(myDataSet,targetDataBaseFile);
						
						
							myStatus.RestoreBarCurrent=98;
							myStatus.Refresh();
							// Settings are read into the typed mySettingsDataSet rather than a
							// plain DataSet, because checkSettingsTable takes that type and looks
							// its row up with Find(1).
							mySettingsDataSet mySettingsData=new mySettingsDataSet();
							selectString=@"SELECT * FROM settings";
					
							myRestoreCommand= new OleDbCommand(selectString,myRestoreConnection);
							myRestoreAdapter=new OleDbDataAdapter(myRestoreCommand);
							myRestoreConnection.Open();
							myRestoreAdapter.Fill(mySettingsData,"settings");
							myRestoreConnection.Close();

				
							checkSettingsTable(mySettingsData,targetDataBaseFile);
							myStatus.RestoreBarCurrent=100;
							myStatus.Refresh();

							// autoRestoreFlag was set true at the start of the restore; while it
							// is true, the message is skipped and the flag is cleared instead.
							if(autoRestoreFlag==false)
							{
								MessageBox.Show("DataBase Restore Complete");
							}
							else
							{
								autoRestoreFlag=false;
							}
                    
						}

					} //end if contains restore\\knockItV2Bak.mdb
				}
				catch(Exception)
				{
					// The catch below tells the user that the restore failed.
					throw;
				}
			}
			catch(Exception myException)
			{
				// Any failure in the restore reaches here through the inner rethrow and is shown
				// as two message boxes, the second one holding the exception text.
				MessageBox.Show("There was a problem restoring your database,\r\ntry restarting your computer and use\r\nUse KnockUtilites to check and restore your database");
				MessageBox.Show("Error = " + myException.Message);
			}

			
			// The status form is closed whether the restore finished or failed.
			if(myStatus!=null)
			{
				myStatus.Close();
			}
			// Clearing the flags first means that any check run by repairButton's click handler
			// uses the temp adapters again, and restoreDefault no longer asks for a restore.
			restoreDataBaseFlag=false;
			restoreDefault=false;
			repairButton.PerformClick();
		}
		private void fixDbErrors()
		{
			try
			{
				// Makes the form visible and repaints it before the click, then reports any
				// exception from the handler instead of letting it escape.
				Show();
				Refresh();
				repairButton.PerformClick();
			}
			catch(Exception myException)
			{
				MessageBox.Show("Error = " + myException.Message);
			}
		}
		#endregion
		/// <summary>
		/// Deletes every file in the Relay and Retry folders beside the data folder. The folder is
		/// found by replacing each occurrence of Data in myDataPath with Messages, so a path ending
		/// in Data\ yields Messages\Relay and Messages\Retry. Each folder has its own empty catch,
		/// so a missing Relay folder or a locked file stops only that folder's loop.
		/// </summary>
		private void clearEmailFiles()
		{
			string myDir=myDataPath;
			myDir=myDir.Replace("Data","Messages");
			string retryDir=myDir+"Retry";
			string relayDir=myDir + "Relay";
			DirectoryInfo myInfo;
			FileInfo[] myFiles;

			try
			{
				myInfo=new DirectoryInfo(relayDir);
				myFiles=myInfo.GetFiles();
				foreach(FileInfo myFile in myFiles)
				{
					myFile.Delete();
				}

			}
			catch(Exception){}
			try
			{

				myInfo=new DirectoryInfo(retryDir);
				myFiles=myInfo.GetFiles();
				foreach(FileInfo myFile in myFiles)
				{
					myFile.Delete();
				}
			}
			catch(Exception){}

		}

		private void utilities_Load(object sender, System.EventArgs e)
		{
			// Gives the browse button the focus when the form loads.
			browseButton.Select();
		}

		/// <summary>
		/// The start switches run once the form is shown, since repairButton.PerformClick does
		/// nothing before.
		/// </summary>
		private void utilities_Shown(object sender, System.EventArgs e)
		{
			if(restoreDefault)
			{
				autoRestore();
			}
			else if(fixErrors)
			{
				fixDbErrors();
			}
		}

		/// <summary>
		/// Renames each file in the message folders whose name holds a character that a Windows
		/// file name can't hold, putting '_' in its place, and lists what it renamed.
		/// </summary>
		private void checkInvalidFileNames()
		{
			// Same folder rule as clearEmailFiles: every Data in the path becomes Messages.
			string myDir=myDataPath.Replace("Data","Messages");
			// Each of these nine characters is replaced with an underscore; for example, a file
			// named a:b?.txt becomes a_b_.txt.
			char[] invalidChars=new char[]{'\\','/',':','*','?','"','<','>','|'};
			int renamedCount=0;
			statusBox.Text="Checking file names";
			foreach(string folderName in new string[]{"Relay","Retry"})
			{
				DirectoryInfo myInfo=new DirectoryInfo(myDir+folderName);
				// A folder that does not exist is skipped rather than treated as an error.
				if(!myInfo.Exists)
				{
					continue;
				}
				foreach(FileInfo myFile in myInfo.GetFiles())
				{
					string newName=myFile.Name;
					foreach(char invalidChar in invalidChars)
					{
						newName=newName.Replace(invalidChar,'_');
					}
					if(newName!=myFile.Name)
					{
						statusBox.Text+="\r\n"+myFile.Name+" renamed to "+newName;
						// MoveTo throws if a file with the new name already exists, for instance
						// when two names clean to the same result, and the exception leaves this
						// method.
						myFile.MoveTo(Path.Combine(myInfo.FullName,newName));
						renamedCount++;
					}
				}
			}
			// The count covers the renames in both folders.
			statusBox.Text+="\r\n"+renamedCount+" file names fixed";
		}





	}
}
