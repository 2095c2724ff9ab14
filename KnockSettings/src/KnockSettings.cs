/*
 * Loads one row of account and response settings from a database table, plus a set of named values
 * read through KnockFiler, into this window's controls, and writes them back. resetSettingsForm
 * fills the dataset and the controls on load and on reset. saveButton_Click writes the KnockFiler
 * values first, then copies the controls into the last row of the settings table and sends the
 * changes through the adapter. Nearly every control's change handler sets hasChanges, which the
 * exit and closing paths read to offer a save; it is cleared after a successful database update,
 * after a reload, or on exit. The response-mode radios, the two response checks and the
 * pending-days value keep each other in step, with 1000 days standing for the invisible mode.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Xml.XPath;
using System.Diagnostics;
using NET_SERVER_EMAILLib;
using System.Security.Cryptography;


namespace KnockSettings
{
	public partial class KnockSettings : System.Windows.Forms.Form
    {

        ////////////////////////////////////          
        //  Method :getName          
        //  Input  :Data DataRow contains user data         
        //  Description: 
        //      Copies the user name from the row into the user name box
        //
        ////////////////////////////////////          

        void getName(DataRow dataRow)
        {
            userNameTextBox.Text = dataRow["userName"].ToString();
        }

        ////////////////////////////////////          
        //  Method : saveButton_Click      
        ///////////////////
        private void saveButton_Click(object sender, System.EventArgs e) {
            // Runs on every click whether or not hasChanges is set: the KnockFiler values are
            // written first, then the database row, and subject phrases last and only if they were
            // edited. Each of the first two steps catches and shows its own failure, so a failure
            // in one does not stop the next.
            saveAllXMLSettings();
            saveAllDataBaseSettings();
            if (hasSubjectChanges) {
                saveSubjectPhrases();
            }
        }

        /// <summary>
        /// Each value is written by first selecting its key through SettingName and then calling
        /// setSettingValue, so the two calls must stay paired in that order. Booleans are stored as
        /// bool.ToString text and numbers as the NumericUpDown value text. The first exception
        /// shows a message and skips every setting after it.
        /// </summary>
        void saveAllXMLSettings() {
            KnockFiler myFiler = new KnockFiler();
            try {
                myFiler.SettingName = "useSpamKillerFlag";
                myFiler.setSettingValue(useAutoSpamKillerCheck.Checked.ToString());

                myFiler.SettingName = "phraseFilterFlag";
                myFiler.setSettingValue(enablePhraseFilterCheck.Checked.ToString());

                myFiler.SettingName = "spamThreshold";
                // The two weights are held in the controls as whole thousandths and stored as
                // fractions: a spin value of 750 is saved as 0.75, and resetSettingsForm
                // multiplies by 1000 on load to get 750 back.
                myFiler.setSettingValue((spamThresholdUD.Value / 1000).ToString());

                myFiler.SettingName = "nonSpamBias";
                myFiler.setSettingValue((nonSpamBiasUD.Value / 1000).ToString());

                myFiler.SettingName = "pTokenLimit";
                // pTokenLimit, like the other counts below, is stored unscaled.
                myFiler.setSettingValue(pTokenLimitUD.Value.ToString());

                myFiler.SettingName = "illegalChars";
                myFiler.setSettingValue(illegalCharsBox.Text.Trim());

                myFiler.SettingName = "groupSize";
                myFiler.setSettingValue(groupSizeUD.Value.ToString());

                myFiler.SettingName = "dnsServer1";
                myFiler.setSettingValue(dnsServer1Box.Text.Trim());

                myFiler.SettingName = "dnsServer2";
                myFiler.setSettingValue(dnsServer2Box.Text.Trim());

                myFiler.SettingName = "localIpAddress";
                myFiler.setSettingValue(localIpAddressBox.Text.Trim());

                myFiler.SettingName = "useSmartHost";
                myFiler.setSettingValue(useSmartHostCheck.Checked.ToString());

                myFiler.SettingName = "popLogging";
                myFiler.setSettingValue(logPopCheck.Checked.ToString());

                myFiler.SettingName = "popLoggingFlag";
                // The popLoggingFlag key carries useQuickControlCheck, while logPopCheck goes
                // under popLogging; resetSettingsForm reads them back with the same pairing.
                myFiler.setSettingValue(useQuickControlCheck.Checked.ToString());

                myFiler.SettingName = "smtpLogging";
                myFiler.setSettingValue(logSmtpCheck.Checked.ToString());

                myFiler.SettingName = "maxMessageSize";
                myFiler.setSettingValue(maxMessageSizeUD.Value.ToString());

                myFiler.SettingName = "quickDisplayTime";
                myFiler.setSettingValue(quickDisplayTimeUD.Value.ToString());

                myFiler.SettingName = "clickDisplayTime";
                myFiler.setSettingValue(clickDisplayTimeUD.Value.ToString());

                myFiler.SettingName = "displayAll";
                // displayAll is stored as its own flag next to the five filters it controls, not
                // derived from them.
                myFiler.setSettingValue(rDisplayAll.Checked.ToString());

                myFiler.SettingName = "displayAccept";
                myFiler.setSettingValue(rDisplayAccept.Checked.ToString());

                myFiler.SettingName = "displayPending";
                myFiler.setSettingValue(rDisplayPending.Checked.ToString());

                myFiler.SettingName = "displayDenied";
                myFiler.setSettingValue(rDisplayDenied.Checked.ToString());

                myFiler.SettingName = "displayNewPending";
                myFiler.setSettingValue(rDisplayNewPending.Checked.ToString());

                myFiler.SettingName = "displayAllNew";
                myFiler.setSettingValue(rDisplayAllNew.Checked.ToString());

                myFiler.SettingName = "restartServerDelay";
                myFiler.setSettingValue(restartServerDelayUD.Value.ToString());

                myFiler.SettingName = "shutDownInterval";
                myFiler.setSettingValue(shutDownIntervalUD.Value.ToString());

                myFiler.SettingName = "maxPopThreads";
                myFiler.setSettingValue(maxPopThreadsUD.Value.ToString());

                myFiler.SettingName = "maxSmtpThreads";
                myFiler.setSettingValue(maxSmtpThreadsUD.Value.ToString());

                myFiler.SettingName = "loggingBoxMaxLines";
                myFiler.setSettingValue(loggingMaxLinesUD.Value.ToString());

                myFiler.SettingName = "loggingBoxDefaultCount";
                myFiler.setSettingValue(loggingDefaultLinesUD.Value.ToString());

                myFiler.SettingName = "quickHealFlag";
                myFiler.setSettingValue(quickHealCheck.Checked.ToString());
                myFiler = null;

            }
            catch (Exception ex) {
                MessageBox.Show("error = " + ex.Message);
            }
            finally {
                myFiler = null;
            }
        }

        /// <summary>
        /// Copies the controls into the last row of the settings table, the same row
        /// resetSettingsForm shows, then sends only the changed rows through mySettingsAdapter.
        /// With an empty table the index is -1, the indexer throws, and the catch below rejects all
        /// edits.
        /// </summary>
        void saveAllDataBaseSettings() {

            try {

                // An empty secret is stored as the marker text No Secret; resetSettingsForm treats
                // that text as no secret and disables secretCheck.
                if (mySecretBox.Text.Trim().Length == 0) {
                    mySecretBox.Text = "No Secret";
                }
                int myCount = mySettingsDataSet1.Tables["settings"].Rows.Count - 1;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["userName"] = userNameTextBox.Text;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["password"] = passwordTextBox.Text;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["popServer"] = popTextBox.Text;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["smtpServer"] = smtpTextBox.Text;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["emailAddress"] = emailTextBox.Text;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["secretSubjectCode"] = mySecretBox.Text;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["sendEmailRecievedMessage"] = sendUserResponseCheck.Checked;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["sendKnockItTagLine"] = sendKnockResponseCheck.Checked;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["allowCodedSubject"] = secretCheck.Checked;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["deleteOldCheck"] = deleteInactiveSpammersCheck.Checked;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["pendingEmailDays"] = pendingDaysUD.Value;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["deniedAddressDays"] = deniedDaysUD.Value;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["secretCodeDays"] = secretDaysUD.Value;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["pendingEmailDays"] = pendingDaysUD.Value;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["popPort"] = popPortUD.Value;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["smtpPort"] = smtpPortUD.Value;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["secretCodedays"] = secretDaysUD.Value;
                mySettingsDataSet1.Tables["settings"].Rows[myCount]["subjectText"] = responseSubjectText.Text.Trim();


                // GetChanges returns null when the dataset holds no added, modified or deleted
                // rows; that path returns without clearing hasChanges.
                DataSet myDataSet = mySettingsDataSet1.GetChanges();
                //check to see if there were changes
                if (myDataSet == null) {
                    MessageBox.Show("There were no changes", "No Changes", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                // Only the first table of the change set is checked, and only rows that carry
                // errors are reported.
                DataTable myChangedDataTable = myDataSet.Tables[0];
                DataRow[] myDataArray = myChangedDataTable.GetErrors();
                // With no errors, the update runs on an explicitly opened connection, and
                // AcceptChanges afterwards marks the rows unchanged so the next GetChanges sees
                // only later edits. SavedEvent then gets command 1 and status 0, and hasChanges is
                // cleared, which is how exitButton_Click and KnockSettings_Closing tell that the
                // save succeeded.
                if (myDataArray.Length == 0) {
                    myConnection.Open();
                    mySettingsAdapter.Update(myDataSet);
                    myConnection.Close();
                    mySettingsDataSet1.AcceptChanges();
                    SendSavedEvent(1, "", 0);
                    hasChanges = false;
                }
                else {
                    // Each failing column's message is appended on its own line; a row with a row
                    // error but no column errors adds nothing to the text.
                    string myErrorString = null;
                    foreach (DataRow myRow in myDataArray) {
                        foreach (DataColumn myCol in myRow.GetColumnsInError()) {
                            myErrorString = myErrorString + myRow.GetColumnError(myCol) + "\n";
                        }
                    }
                    MessageBox.Show("Errors in data: " + myErrorString, " Please Fis ", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }

            }
            catch (Exception ex) {
                // Any failure during the copy or update discards every pending edit in the
                // dataset and is shown. The form controls keep what the user typed, and
                // hasChanges stays set.
                mySettingsDataSet1.RejectChanges();
                MessageBox.Show("Error saving settings, error = " + ex.Message);
            }
            finally {
                // Runs on every exit path, including the early return for no changes.
                myConnection.Close();

            }

        }

        private void exitButton_Click(object sender, System.EventArgs e)
        {
            if (hasChanges)
            {
                // Yes runs saveButton_Click in full, and a save that failed keeps the window open.
                // Otherwise the flag is cleared afterwards, so Closing only asks again for subject
                // or secret changes.
                DialogResult dr = MessageBox.Show("Save Changes", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (dr == DialogResult.Yes){
					saveButton.PerformClick();
					if (hasChanges)
						return;
				}
            }
            hasChanges = false;
            this.Close();
        }

        /// <summary>
        /// Reloads everything from scratch: the dataset is cleared and refilled, the last row of
        /// the settings table fills the account controls, and then each KnockFiler value fills its
        /// control. Assigning the controls fires their change handlers, which set hasChanges, so
        /// the flag is cleared at the end. Any database or cast failure goes to the outer catch,
        /// which closes the connection and shows the error.
        /// </summary>
        public void resetSettingsForm(){
            try {
                // Clear comes first so that Fill does not add to the rows already present.
                mySettingsDataSet1.Clear();
                myConnection.Open();
                mySettingsAdapter.Fill(mySettingsDataSet1);
                myConnection.Close();
                // The last row is used, matching saveAllDataBaseSettings; an empty table gives
                // index -1 and the indexer throws into the outer catch.
                int myCount = mySettingsDataSet1.Tables["settings"].Rows.Count - 1;
                // ToString turns a DBNull column into an empty string, so these text fields load
                // without throwing.
                userNameTextBox.Text = mySettingsDataSet1.Tables["settings"].Rows[myCount]["userName"].ToString();
                passwordTextBox.Text = mySettingsDataSet1.Tables["settings"].Rows[myCount]["password"].ToString();
                popTextBox.Text = mySettingsDataSet1.Tables["settings"].Rows[myCount]["popServer"].ToString();
                smtpTextBox.Text = mySettingsDataSet1.Tables["settings"].Rows[myCount]["smtpServer"].ToString();
                emailTextBox.Text = mySettingsDataSet1.Tables["settings"].Rows[myCount]["emailAddress"].ToString();
               // These direct casts throw on DBNull or on a column of another type. The outer
               // catch then leaves every control after that point unchanged, skips the file
               // settings and shows the error.
               sendUserResponseCheck.Checked = (bool)mySettingsDataSet1.Tables["settings"].Rows[myCount]["sendEmailRecievedMessage"];
               sendKnockResponseCheck.Checked = (bool)mySettingsDataSet1.Tables["settings"].Rows[myCount]["sendKnockItTagLine"];
				secretCheck.Checked = (bool)mySettingsDataSet1.Tables["settings"].Rows[myCount]["allowCodedSubject"];
				mySecretBox.Text = (string)mySettingsDataSet1.Tables["settings"].Rows[myCount]["secretSubjectCode"];
               deleteInactiveSpammersCheck.Checked = (bool)mySettingsDataSet1.Tables["settings"].Rows[myCount]["deleteOldCheck"];
               deniedDaysUD.Value =(int)mySettingsDataSet1.Tables["settings"].Rows[myCount]["deniedAddressDays"];
               secretDaysUD.Value = (int)mySettingsDataSet1.Tables["settings"].Rows[myCount]["secretCodeDays"];
               pendingDaysUD.Value = (int)mySettingsDataSet1.Tables["settings"].Rows[myCount]["pendingEmailDays"];
               popPortUD.Value = (int)mySettingsDataSet1.Tables["settings"].Rows[myCount]["popPort"];
               smtpPortUD.Value = (int)mySettingsDataSet1.Tables["settings"].Rows[myCount]["smtpPort"];
               // expireDays is set from the same column as secretDaysUD.
               expireDays = (int)mySettingsDataSet1.Tables["settings"].Rows[myCount]["secretCodeDays"];
               // The No Secret marker written by saveAllDataBaseSettings disables secretCheck and
               // forces it off; any other secret enables it and re-applies the stored
               // allowCodedSubject flag, so the earlier assignment to secretCheck is superseded in
               // both branches.
               if (mySecretBox.Text == "No Secret") {
                   secretCheck.Enabled = false;
                   secretCheck.Checked = false;
               }
               else {
                   secretCheck.Enabled = true;
                   secretCheck.Checked = (bool)mySettingsDataSet1.Tables["settings"].Rows[myCount]["allowCodedSubject"];
               }
               responseSubjectText.Text = (string)mySettingsDataSet1.Tables["settings"].Rows[myCount]["subjectText"];

				//set login details
				if ((userNameTextBox.Text.IndexOf("NoSmtpLogin") == 0) || (passwordTextBox.Text.IndexOf("NoSmtpLogin") == 0)) {
					smtpLoginRequired(false);
				}
				else {
					smtpLoginRequired(true);
				}

                // tester only receives the TryParse result; the value actually loaded is parsed
                // again with Convert.ToDecimal.
                float tester;
				KnockFiler myFiler = new KnockFiler();
                try {
                myFiler.SettingName = "phraseFilterFlag";
                enablePhraseFilterCheck.Checked = Convert.ToBoolean( myFiler.SettingValue);
                myFiler.SettingName = "useSpamKillerFlag";
				useAutoSpamKillerCheck.Checked = Convert.ToBoolean( myFiler.SettingValue);

                myFiler.SettingName = "spamThreshold";
                // A value that does not parse as a float leaves spamThresholdUD unchanged instead
                // of throwing. Example: a stored 0.75 becomes 750.
                if (float.TryParse(myFiler.SettingValue, out tester))
                    spamThresholdUD.Value = Convert.ToDecimal(myFiler.SettingValue) *1000;

                myFiler.SettingName = "nonSpamBias";
                if (float.TryParse(myFiler.SettingValue, out tester))
                    nonSpamBiasUD.Value = Convert.ToDecimal(myFiler.SettingValue) * 1000;

                myFiler.SettingName = "pTokenLimit";
                // A value outside the control's Minimum or Maximum makes the Value setter throw.
                // The inner catch then shows the error and stops loading every setting after it.
                pTokenLimitUD.Value = Convert.ToDecimal(myFiler.SettingValue);

                // From here each setting follows the same steps: SettingValue is first assigned
                // the control's current value, then SettingName selects the key, and the control
                // is loaded from SettingValue as read after that. The five settings above are read
                // without the first step.
                myFiler.SettingValue = quickDisplayTimeUD.Value.ToString();
                myFiler.SettingName = "quickDisplayTime";
                // Convert.ToInt32 throws on text that is not a whole number; the inner catch
                // reports it, and the remaining file settings are not loaded.
                quickDisplayTimeUD.Value = Convert.ToInt32(myFiler.SettingValue);

                myFiler.SettingValue = clickDisplayTimeUD.Value.ToString();
                myFiler.SettingName = "clickDisplayTime";
                clickDisplayTimeUD.Value = Convert.ToInt32(myFiler.SettingValue);

				myFiler.SettingValue = illegalCharsBox.Text;
 				myFiler.SettingName = "illegalChars";
                illegalCharsBox.Text = myFiler.SettingValue;

                myFiler.SettingValue = groupSizeUD.Value.ToString();
                myFiler.SettingName = "groupSize";
                groupSizeUD.Value = Convert.ToInt32(myFiler.SettingValue);

                myFiler.SettingValue = restartServerDelayUD.Value.ToString();
                myFiler.SettingName = "restartServerDelay";
                restartServerDelayUD.Value = Convert.ToInt32(myFiler.SettingValue);

                myFiler.SettingValue = shutDownIntervalUD.Value.ToString();
                myFiler.SettingName = "shutDownInterval";
                shutDownIntervalUD.Value = Convert.ToInt32(myFiler.SettingValue);

                myFiler.SettingValue = dnsServer1Box.Text.Trim();
                myFiler.SettingName = "dnsServer1";
                dnsServer1Box.Text = myFiler.SettingValue;

                myFiler.SettingValue = dnsServer2Box.Text.Trim();
                myFiler.SettingName = "dnsServer2";
                dnsServer2Box.Text = myFiler.SettingValue;

                myFiler.SettingValue = localIpAddressBox.Text.Trim();
                myFiler.SettingName = "localIpAddress";
                localIpAddressBox.Text = myFiler.SettingValue;

                myFiler.SettingValue = useSmartHostCheck.Checked.ToString();
                myFiler.SettingName = "useSmartHost";
                useSmartHostCheck.Checked = Convert.ToBoolean(myFiler.SettingValue);

               myFiler.SettingValue = logPopCheck.Checked.ToString();
               myFiler.SettingName = "popLogging";
               logPopCheck.Checked = Convert.ToBoolean(myFiler.SettingValue);

               myFiler.SettingValue = logSmtpCheck.Checked.ToString();
               myFiler.SettingName = "smtpLogging";
               logSmtpCheck.Checked = Convert.ToBoolean(myFiler.SettingValue);

               myFiler.SettingValue = useQuickControlCheck.Checked.ToString();
               myFiler.SettingName = "popLoggingFlag";
               useQuickControlCheck.Checked = Convert.ToBoolean(myFiler.SettingValue);

               myFiler.SettingValue = maxMessageSizeUD.Value.ToString();
               myFiler.SettingName = "maxMessageSize";
               maxMessageSizeUD.Value = Convert.ToInt32(myFiler.SettingValue);

               // The display flags are primed with fixed text, true for displayAll and false for
               // the five others, instead of with the controls' current state.
               myFiler.SettingValue = "true";
               myFiler.SettingName = "displayAll";
               rDisplayAll.Checked = Convert.ToBoolean(myFiler.SettingValue);

               myFiler.SettingValue = "false";
               myFiler.SettingName = "displayAccept";
               rDisplayAccept.Checked = Convert.ToBoolean(myFiler.SettingValue);

               myFiler.SettingValue = "false";
               myFiler.SettingName = "displayPending";
               rDisplayPending.Checked = Convert.ToBoolean(myFiler.SettingValue);

               myFiler.SettingValue = "false";
               myFiler.SettingName = "displayDenied";
               rDisplayDenied.Checked = Convert.ToBoolean(myFiler.SettingValue);

               myFiler.SettingValue = "false";
               myFiler.SettingName = "displayNewPending";
               rDisplayNewPending.Checked = Convert.ToBoolean(myFiler.SettingValue);

               myFiler.SettingValue = "false";
               myFiler.SettingName = "displayAllNew";
               rDisplayAllNew.Checked = Convert.ToBoolean(myFiler.SettingValue);

               myFiler.SettingValue = maxPopThreadsUD.Value.ToString();
               myFiler.SettingName = "maxPopThreads";
               maxPopThreadsUD.Value = Convert.ToInt32(myFiler.SettingValue);

               myFiler.SettingValue = maxSmtpThreadsUD.Value.ToString();
               myFiler.SettingName = "maxSmtpThreads";
               maxSmtpThreadsUD.Value = Convert.ToInt32(myFiler.SettingValue);

               myFiler.SettingValue = loggingMaxLinesUD.Value.ToString();
               myFiler.SettingName = "loggingBoxMaxLines";
               loggingMaxLinesUD.Value =Convert.ToInt32(myFiler.SettingValue);

               myFiler.SettingValue = quickHealCheck.Checked.ToString();
               myFiler.SettingName = "quickHealFlag";
               quickHealCheck.Checked = Convert.ToBoolean(myFiler.SettingValue);

               // loggingBoxDefaultCount is read after quickHealFlag, the reverse of the order
               // saveAllXMLSettings writes them. Each read is selected by name, so the order only
               // affects which controls stay unloaded when an earlier read throws.
               myFiler.SettingValue = loggingDefaultLinesUD.Value.ToString();
               myFiler.SettingName = "loggingBoxDefaultCount";
               loggingDefaultLinesUD.Value = Convert.ToInt32(myFiler.SettingValue);

               // With every control loaded, the response-mode radio is derived from the pending
               // days and the two response checks rather than read from storage.
               setKnockResponseMode();
               hasChanges = false;
                }
                catch (Exception ex) {
                    MessageBox.Show("Error loading the settings file, error = " + ex.Message);
                }
                finally {
                    myFiler = null;
                }
                // Reached even when the inner catch reported a file error, so a partial load still
                // leaves the form marked unchanged.
                hasChanges = false;

			}
            catch (Exception ex) {
                myConnection.Close();
                MessageBox.Show("Error loading settings, error = " + ex.Message);
            }

        }
        /// <summary>
        /// Keeps the login checkbox and the enabled state of both credential boxes in step; the box
        /// contents are left as they are.
        /// </summary>
        void smtpLoginRequired(bool myCheck) {

            if (myCheck) {
                loginRequired.Checked = true;
                userNameTextBox.Enabled = true;
                passwordTextBox.Enabled = true;
            }
            else {
                loginRequired.Checked = false;
                userNameTextBox.Enabled = false;
                passwordTextBox.Enabled = false;
            }
        }

		private void resetButton_Click(object sender, System.EventArgs e) {
            resetSettingsForm();
        }

        /// <summary>
        /// Sets the starting size before the first load. resetSettingsForm catches its own
        /// failures, so this catch only sees exceptions from the sizing and refresh or from inside
        /// that method's outer catch block; it discards any dataset edits.
        /// </summary>
        private void KnockSettings_Load(object sender, System.EventArgs e)
        {
            try {
                this.Height = 520;
                this.Width = 474;
                this.Refresh();
                resetSettingsForm();
            }
            catch {
                mySettingsDataSet1.RejectChanges();
            }

        }

        /// <summary>
        /// Like the other one-line handlers that follow, this only marks the form as changed; the
        /// flag drives the save prompts in exitButton_Click and KnockSettings_Closing.
        /// </summary>
        private void smtpPortChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }


        private void emailAddressChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void userNameChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void passwordChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void popTextBox_TextChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void emailTextBox_TextChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }


        /// <summary>
        /// Handlers are kept in eventSet under SavedEventKey rather than in a delegate field, so
        /// adding, removing and firing all go through the same keyed store.
        /// </summary>
        public event KnockMainEventHandler SavedEvent
        {
            add {
                eventSet.AddHandler(SavedEventKey, value);
            }
            remove {
                eventSet.RemoveHandler(SavedEventKey, value);
            }
        }
		

		protected virtual void OnSavedEvent(KnockMainEventArgs e)
		{
			eventSet.Fire(SavedEventKey, this, e);

		}

		/// <summary>
		/// Command 1 with status 0 is sent after a database update, and command 0 with status 1
		/// when the form closes.
		/// </summary>
		public void SendSavedEvent(int command, string message, int status){ 
			OnSavedEvent(new KnockMainEventArgs( command,  message,  status));
		}

   
		/// <summary>
		/// One prompt covers all three kinds of pending edits. After Yes, subject phrases and
		/// secrets are saved only if the main settings saved, or if only they changed.
		/// </summary>
		private void KnockSettings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            if (hasChanges || hasSubjectChanges || hasSecretChanges) {
                DialogResult dr = MessageBox.Show("Save Changes", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (dr == DialogResult.Yes) {
                    if (hasChanges) {
                        saveAllXMLSettings();
                        saveAllDataBaseSettings();
                        // A save that failed keeps the window open with the edits.
                        if (hasChanges) {
                            e.Cancel = true;
                            return;
                        }
                    }
                    if (hasSubjectChanges) {
                        saveSubjectPhrases();
                    }
                    if (hasSecretChanges) {
                        saveSecrets();
                    }
                }
            }
            // Fires on every close that was not cancelled above, including when the user answers
            // No and nothing is saved.
            SendSavedEvent(0, "", 1);
		}

        private void loginRequired_CheckedChanged(object sender, System.EventArgs e)
        {
            smtpLoginRequired(loginRequired.Checked);
            hasChanges = true;
        }

        /// <summary>
        /// Writes the NoSmtpLogin marker into both boxes, the text resetSettingsForm later
        /// recognises to switch login off, and applies the same checkbox and enabled state as
        /// smtpLoginRequired(false).
        /// </summary>
        private void loginDefault_Click(object sender, System.EventArgs e)
        {
            userNameTextBox.Text = "NoSmtpLogin";
            passwordTextBox.Text = "NoSmtpLogin";
            loginRequired.Checked = false;
            userNameTextBox.Enabled = false;
            passwordTextBox.Enabled = false;

        }

        private void deniedDays_ValueChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void deleteCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }


        private void VisitLink(string target) {
			//pass the url to shell execute in order to open html page with user's default browser
			Process.Start(target);
		}

 
		private void register_Click(object sender, System.EventArgs e) {
			// Any failure to start the browser is caught and shown rather than passed on.
			try	{
                string url = "http://www.vendor-site.example/register/";
				VisitLink(url);
			}catch (Exception ex){
				MessageBox.Show("Unable to open link that was clicked." + ex.Message);
			}
		}

		private void webSiteMenuItem_Click(object sender, System.EventArgs e)
		{
			try	{
                string url = "http://www.vendor-site.example/";
				VisitLink(url);
			}catch (Exception ex){
				MessageBox.Show("Unable to open link that was clicked." + ex.Message);
			}
		}

		private void aboutMenuItem_Click(object sender, System.EventArgs e)
		{
			AboutBox myAbout = new AboutBox();
			myAbout.ShowDialog(this);
		}

		private void enterRegistrationKey(object sender, System.EventArgs e)
		{
            // Forwards to registrationButton so both entry points open the same registration
            // dialog.
            registrationButton.PerformClick();
		}


		private void helpMenuItem_Click(object sender, System.EventArgs e)
		{

			// The install folder is everything in myDataPath before the first Data, wherever it
			// occurs; for C:\App\Data\ the help file becomes C:\App\HelpFiles.chm. A path without
			// Data makes IndexOf return -1 and Substring throw, which this handler does not catch.
			string myHelpPath=myDataPath.Substring(0,myDataPath.IndexOf("Data"));
			ProcessStartInfo myInfo = new ProcessStartInfo(); 
			myInfo.FileName=myHelpPath + "HelpFiles.chm";
			myInfo.WorkingDirectory=myHelpPath;
			Process.Start (myInfo ); 	
		}

        private void mySecret_TextChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void secretCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void pendingDays_TextChanged(object sender, System.EventArgs e)
        {
            hasChanges = true; 
           
        }

		private void pendingDays_Leave(object sender, System.EventArgs e)
		{
			// On leaving the days box, 1000 is kept and only brings up the invisible-mode warning;
			// any other value above 30 is reset to 1. Example: 45 becomes 1, while 30 stays.
			if (pendingDaysUD.Value == 1000)
				MessageBox.Show("You have selected \"Invisible Mode\" All unknown senders \r\n" +
					"Not on your approved list or with a proper secret will \r\n" +
					" be deleted, no warnings or notifications will be sent");
			else
				if (pendingDaysUD.Value > 30) {
					pendingDaysUD.Value = 1;
				}
		}

		private void accountsButton_Click(object sender, System.EventArgs e) {
            // Each click creates a new EmailConfiguration and replaces accountManager, and Show
            // returns at once, so earlier windows stay open while only the latest is referenced.
            accountManager = new EmailConfiguration();
            accountManager.SavedEvent += new EmailConfiguration.EmailConfigurationEventHandler(OnEmailConfigurationSavedEvent);
            accountManager.Show();


		}

        protected void OnEmailConfigurationSavedEvent(object sender, EmailConfiguration.EmailConfigurationEventArgs e) {
            // Command 0 unsubscribes from accountManager, the most recently opened window, which
            // need not be the sender. Removing with a new delegate works because delegates for the
            // same method and target compare equal. Command 1 needs no action.
            switch (e.command) {
                case 0: //cancel
                    accountManager.SavedEvent -= new EmailConfiguration.EmailConfigurationEventHandler(OnEmailConfigurationSavedEvent);
                    break;
                case 1: //Save
                    break;
              }
        }

 		private void utilitesMenuItem_Click(object sender, System.EventArgs e)
		{

			// Same folder derivation as helpMenuItem_Click, with the same exception for a path
			// without Data.
			string myPath=myDataPath.Substring(0,myDataPath.IndexOf("Data"));
			ProcessStartInfo myInfo = new ProcessStartInfo(); 
			myInfo.FileName=myPath + "KnockUtilities.exe";
			myInfo.WorkingDirectory=myPath;
			Process.Start (myInfo ); 	
		}

        private void smtpPort_ValueChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void popPort_ValueChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void advancedSettings_Click(object sender, System.EventArgs e)
        {
        }

        private void useSpamKillerCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void spamThresholdUD_ValueChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void nonSpamBiasUD_ValueChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;

        }

        private void pTokenLimitUD_ValueChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void registrationButton_Click(object sender, System.EventArgs e)
        {
            KnockRegistration myReg = new KnockRegistration();
            myReg.ShowDialog(this);
        }

        private void invisibleRadio_CheckedChanged(object sender, System.EventArgs e) {
            // Checking invisible clears both response checks before setting 1000 days, so any
            // handlers those checks fire still see the previous days value. Leaving invisible
            // brings any value above 30, including 1000, back to 7.
            if (invisibleRadio.Checked) {
                sendUserResponseCheck.Checked = false;
                sendKnockResponseCheck.Checked = false;
                pendingDaysUD.Value = 1000;
            }
            else {
				if (pendingDaysUD.Value > 30) {
					pendingDaysUD.Value = 7;
				}
            }
            hasChanges = true;
        }

        private void stealthRadio_CheckedChanged(object sender, System.EventArgs e) {
            // Stealth turns both responses off and drops 1000 days back to 7, so leaving invisible
            // through stealth does not keep 1000 days. This handler does not set hasChanges.
            if (stealthRadio.Checked){
                sendUserResponseCheck.Checked = false;
                sendKnockResponseCheck.Checked = false;
            	if (pendingDaysUD.Value == 1000)
					pendingDaysUD.Value = 7;

            }
        }

        private void useSmartHostCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void deleteInactiveSpammersCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void sendUserResponseCheck_CheckedChanged(object sender, System.EventArgs e)
        {
			// Turning a response on forces the standard mode; setKnockResponseMode then recomputes
			// the mode, which picks stealth once both checks are off.
			if (sendUserResponseCheck.Checked)
				standardRadio.Checked = true;
               
			setKnockResponseMode();
            hasChanges = true;
        }

        private void sendKnockResponseCheck_CheckedChanged(object sender, System.EventArgs e)
        {
			if (sendKnockResponseCheck.Checked)
				standardRadio.Checked = true;
			setKnockResponseMode();
            hasChanges = true;
        }

        private void useQuickControlCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

		private void setAllDisplaySettings()
        {
            // Checks all five individual display filters; called when displayAll is checked.
            rDisplayAccept.Checked = true;
            rDisplayDenied.Checked = true;
            rDisplayPending.Checked = true;
            rDisplayNewPending.Checked = true;
            rDisplayAllNew.Checked = true;
        }
		private void rDisplayAll_CheckedChanged(object sender, System.EventArgs e) {
			// Checking displayAll checks all five filters; unchecking it leaves them as they are.
			if (rDisplayAll.Checked)
				this.setAllDisplaySettings();
			hasChanges = true;
		}

        private void rDisplayAccept_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking any single filter clears displayAll; the cast requires the sender to be a
            // CheckBox.
            if (((CheckBox) sender).Checked)
            {
            }
            else
                rDisplayAll.Checked = false;
            hasChanges = true;
        }

        private void rDisplayDenied_Click(object sender, EventArgs e)
        {
            // Applies the same rule as the other filters to the denied filter.
            if (((CheckBox) sender).Checked)
            {
            }
            else
                rDisplayAll.Checked = false;
            hasChanges = true;
        }

        private void rDisplayNewPending_CheckedChanged(object sender, EventArgs e)
        {
            if (((CheckBox) sender).Checked)
            {
            }
            else
                rDisplayAll.Checked = false;
            hasChanges = true;
        }

        private void rDisplayPending_CheckedChanged(object sender, EventArgs e)
        {
            if (((CheckBox) sender).Checked)
            {
            }
            else
                rDisplayAll.Checked = false;
            hasChanges = true;
        }

        private void rDisplayAllNew_CheckedChanged(object sender, EventArgs e)
        {
            if (((CheckBox) sender).Checked)
            {
            }
            else
                rDisplayAll.Checked = false;
            hasChanges = true;
        }

        private void logPopCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void logSmtpCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void loggingMaxLinesUD_ValueChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;

        }

        private void loggingDefaultLinesUD_ValueChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void quickDisplayTimeUD_ValueChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void clickDisplayTimeUD_ValueChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void emailTextBox_TextChanged_1(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void popTextBox_TextChanged_1(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void smtpTextBox_TextChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void userNameTextBox_TextChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void passwordTextBox_TextChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void popPortUD_ValueChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        private void smtpPortUD_ValueChanged(object sender, System.EventArgs e)
        {
            hasChanges = true;
        }

        void setKnockResponseMode() {
            // 1000 pending days means invisible whatever the checks say; otherwise both response
            // checks off means stealth and either one on means standard. Example: 7 days with only
            // sendKnockResponseCheck on selects standard.
            if (pendingDaysUD.Value == 1000) {
                invisibleRadio.Checked = true;
            }
            else {
                if (sendUserResponseCheck.Checked == false && sendKnockResponseCheck.Checked == false) {
                    stealthRadio.Checked = true;
                }
                else {
                    standardRadio.Checked = true;
                }
            }
        }

 		private void pendingDaysUD_ValueChanged(object sender, System.EventArgs e)
		{
			// Reaching 1000 selects invisible; other values leave the radio alone until
			// pendingDays_Leave or a radio change adjusts them.
			if (pendingDaysUD.Value == 1000)
				this.invisibleRadio.Checked = true;
            hasChanges = true;
        }
    }
}
