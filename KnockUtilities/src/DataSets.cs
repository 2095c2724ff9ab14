using System;
using System.Data;

namespace KnockUtilities
{
	/// <summary>
	/// The address table of knockitV2.mdb, keyed on emailAddress. Its defaults are the ones the
	/// repair puts in place of a missing value, and the column back-fill of an older table copies them.
	/// </summary>
	public class myRepairDataSet : DataSet
	{
		public myRepairDataSet()
		{
			DataTable table = Tables.Add("addressStatus");
			table.Columns.Add("ID",typeof(int));
			table.Columns.Add("emailAddress",typeof(string));
			foreach(string name in new string[]{"emailName","name","server","subject","knockDelete"})
			{
				table.Columns.Add(name,typeof(string)).DefaultValue = "none";
			}
			table.Columns.Add("numMessagesReceived",typeof(int)).DefaultValue = 1;
			table.Columns.Add("status",typeof(int)).DefaultValue = 300;
			table.Columns.Add("firstReceivedDate",typeof(DateTime)).DefaultValue = DateTime.Today;
			table.Columns.Add("lastReceivedDate",typeof(DateTime)).DefaultValue = DateTime.Today;
			foreach(string name in new string[]{"lastServer","returnPath","ipAddresses"})
			{
				table.Columns.Add(name,typeof(string)).DefaultValue = "none";
			}
			table.PrimaryKey = new DataColumn[]{table.Columns["emailAddress"]};
		}
	}

	/// <summary>
	/// The servers table, keyed on server.
	/// </summary>
	public class myTempServersDataSet : DataSet
	{
		public myTempServersDataSet()
		{
			DataTable table = Tables.Add("serversTable");
			table.Columns.Add("server",typeof(string));
			table.Columns.Add("status",typeof(string));
			table.Columns.Add("listServ",typeof(bool));
			table.PrimaryKey = new DataColumn[]{table.Columns["server"]};
		}
	}

	/// <summary>
	/// The secrets table, keyed on secret.
	/// </summary>
	public class myTempSecretsDataSet : DataSet
	{
		public myTempSecretsDataSet()
		{
			DataTable table = Tables.Add("secretTable");
			table.Columns.Add("secret",typeof(string));
			table.Columns.Add("count",typeof(int));
			table.Columns.Add("days",typeof(int));
			table.Columns.Add("created",typeof(DateTime));
			table.Columns.Add("select",typeof(bool));
			table.PrimaryKey = new DataColumn[]{table.Columns["secret"]};
		}
	}

	/// <summary>
	/// The settings table, keyed on ID; the program keeps its settings in row 1. The settings
	/// window uses it too.
	/// </summary>
	public class mySettingsDataSet : DataSet
	{
		public mySettingsDataSet()
		{
			DataTable table = Tables.Add("settings");
			table.Columns.Add("ID",typeof(int));
			table.PrimaryKey = new DataColumn[]{table.Columns["ID"]};
		}
	}
}
