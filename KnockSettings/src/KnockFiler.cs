/*
 * Reads and writes named string settings in an XML file whose folder comes from a registry value
 * under the local machine key. Each call loads a fresh DataSet, reading the schema first so the
 * setting table has the key that Rows.Find needs, and then the data file. Reading a name that is
 * not present adds a row with the pending value and saves the file. Writing changes an existing
 * row and saves it. Most errors are shown in a message box rather than thrown.
 */
using System;
using System.Data;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;


namespace KnockSettings
{
	public class KnockFiler
	{

		private string settingsFileName = "myXMLSettings.xml";
		private string settingsSchema = "myXMLSettings.xsd";
		private string myDataPath="";


		private string settingName = "";
		private string settingValue = "";
		private string newValue = "";

		/// <summary>
		/// Rejects DTDs and resolves no external resources for both the schema reader and the data
		/// reader.
		/// </summary>
		private static XmlReaderSettings safeReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

		public string SettingValue
		{
			get	{return getSettingValue(settingName);}
			// A value set here is not saved. A later read stores it for a setting that does not
			// exist yet, or returns it when reading fails.
			set {settingValue = value; newValue = settingValue;}
		}

		public string SettingName{set{settingName = value;}}
		public string SettingsSchema{set{settingsSchema = value;}}
		public string SettingsFileName{set{settingsFileName = value;}}

		public KnockFiler()
		{
			
			RegistryKey myKey = Registry.LocalMachine.OpenSubKey("Software\\Caldenor Networks\\myDataPath");
			// File names are appended straight to this path, so the path must end with a
			// separator.
			myDataPath = (string)myKey.GetValue("DataPath");
			myKey.Close();

		}


		public void setSettingValue(string myValue)
		{

			//
			// Sets the setting
			// Saves the file as well
			//
			try
			{
				DataSet ds = new DataSet();
				FileStream fs1 = new FileStream(myDataPath + settingsSchema,FileMode.Open, FileAccess.Read, FileShare.Read); 
				try
				{
					ds.ReadXmlSchema(XmlReader.Create(fs1, safeReaderSettings));
				}
				finally
				{
					fs1.Close();
				}
			
				FileStream fs = new FileStream(myDataPath + settingsFileName,FileMode.Open, FileAccess.Read, FileShare.ReadWrite); 
				try
				{
					ds.ReadXml(XmlReader.Create(fs, safeReaderSettings));
				}
				finally
				{
					fs.Close();
				}


				// The name must already have a row. Otherwise Find returns null and the resulting
				// exception goes to the message box below.
				ds.Tables["setting"].Rows.Find(settingName)["value"] = myValue;
				string fullName = myDataPath + settingsFileName;

				// The data set is written to memory first, so a failure while writing it leaves the file as it was.
				MemoryStream f = new MemoryStream();
				System.Xml.XmlTextWriter w = new System.Xml.XmlTextWriter(f, Encoding.Unicode);
				ds.WriteXml(w);
				w.Flush();
				File.WriteAllBytes(fullName, f.ToArray());
				w.Close();	
			}

			catch(Exception e)
			{
				MessageBox.Show("Error Writing XML file error = " + e.Message);

			}
		}


		private string createNewSetting(DataSet ds, string settingName, string valueToWrite)
		{
			try
			{

				//Create a new record
				if(newValue.Length == 0)
				{
					// When no pending value has been set, a new setting is stored as "4".
					newValue = "4";
				}

				DataRow dr = ds.Tables["setting"].NewRow();
				// IDs follow the row count, so a table with three rows gives the new row the ID
				// "4".
				int settingCount = ds.Tables["setting"].Rows.Count + 1;
				dr["ID"]= settingCount.ToString();
				dr["name"]= settingName;
				dr["value"]= newValue;
				ds.Tables["setting"].Rows.Add(dr);
				string fullName = myDataPath + settingsFileName;
				MemoryStream f = new MemoryStream();
				XmlTextWriter w = new XmlTextWriter(f, Encoding.Unicode);
				ds.WriteXml(w);
				w.Flush();
				File.WriteAllBytes(fullName, f.ToArray());
				w.Close();
				f.Close();

			}
			catch (Exception e)
			{
				MessageBox.Show("148 Error Creating Configuration Setting,\r\nError = " + e.Message);
				// Nothing was saved to read back, so the caller gets the value it was to be created with.
				return newValue;
			}

			// Reads the saved file again, so the returned value is the one that was written.
			return getSettingValue(settingName);
		}

		private string getSettingValue(string settingName)
		{

			DataSet ds = new DataSet();
			// This open is outside the try below, so a missing schema file throws to the caller
			// instead of showing a message.
			FileStream fs1 = new FileStream(myDataPath + settingsSchema,FileMode.Open, FileAccess.Read, FileShare.Read);
			try
			{
				ds.ReadXmlSchema(XmlReader.Create(fs1, safeReaderSettings));
			}
			finally
			{
				fs1.Close();
			}

			try
			{
				FileStream fs = new FileStream(myDataPath + settingsFileName,FileMode.Open, FileAccess.Read, FileShare.ReadWrite); 
				try
				{
					ds.ReadXml(XmlReader.Create(fs, safeReaderSettings));
				}
				finally
				{
					fs.Close();
				}

				//get the required setting
				DataRow settingRow = ds.Tables["setting"].Rows.Find(settingName);
				if(settingRow!=null)
				{
					settingValue = (string) settingRow["value"];
				}
				else
				{
					//create a new setting
					settingValue = createNewSetting(ds, settingName, newValue);
				}


			}
			catch(Exception e)
			{

				MessageBox.Show("error = " + e.Message);
				// The setting could not be read, so the caller gets the value it gave rather than an earlier setting's.
				settingValue = newValue;
			}

			return settingValue;

		}
	}
}
