// Stand-in for the Jet 4.0 OLE DB provider (System.Data.OleDb), which Mono does not have.
// Each .mdb file is an SQLite database opened through Mono.Data.Sqlite: the Data Source of the
// Jet connection string is its path, the rest of that string is ignored. The classes are
// internal and compiled into each part that uses them, so they win over Mono's own.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal class OleDbConnection : DbConnection
	{
		internal SqliteConnection sqliteConnection = new SqliteConnection();
		private string connectionString = "";

		public override string ConnectionString
		{
			get {return connectionString;}
			set {connectionString = value==null ? "" : value;}
		}

		public override string DataSource
		{
			get
			{
				foreach(string part in connectionString.Split(';'))
				{
					if(part.Trim().StartsWith("Data Source=",StringComparison.OrdinalIgnoreCase))
					{
						return part.Substring(part.IndexOf('=')+1).Trim();
					}
				}
				return "";
			}
		}

		public override string Database {get {return DataSource;}}
		public override string ServerVersion {get {return sqliteConnection.ServerVersion;}}
		public override ConnectionState State {get {return sqliteConnection.State;}}

		public override void Open()
		{
			// Jet opens only an existing file; SQLite would create an empty one.
			if(!File.Exists(DataSource))
			{
				throw new FileNotFoundException("Could not find file '"+DataSource+"'.");
			}
			sqliteConnection.ConnectionString = "Data Source="+DataSource;
			sqliteConnection.Open();
		}

		public override void Close()
		{
			sqliteConnection.Close();
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return sqliteConnection.BeginTransaction(isolationLevel);
		}

		protected override DbCommand CreateDbCommand()
		{
			return new OleDbCommand("",this);
		}
	}

	internal class OleDbCommand : DbCommand
	{
		private SqliteCommand sqliteCommand = new SqliteCommand();
		private OleDbConnection connection;

		public OleDbCommand()
		{
		}

		public OleDbCommand(string commandText, OleDbConnection connection)
		{
			CommandText = commandText;
			this.connection = connection;
		}

		public override string CommandText
		{
			get {return sqliteCommand.CommandText;}
			set {sqliteCommand.CommandText = value;}
		}

		public override int CommandTimeout {get; set;}
		public override CommandType CommandType {get; set;}
		public override bool DesignTimeVisible {get; set;}
		public override UpdateRowSource UpdatedRowSource {get; set;}
		protected override DbTransaction DbTransaction {get; set;}

		protected override DbConnection DbConnection
		{
			get {return connection;}
			set {connection = (OleDbConnection)value;}
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get {return sqliteCommand.Parameters;}
		}

		public override void Cancel()
		{
			sqliteCommand.Cancel();
		}

		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return sqliteCommand.CreateParameter();
		}

		public override int ExecuteNonQuery()
		{
			sqliteCommand.Connection = connection.sqliteConnection;
			return sqliteCommand.ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			sqliteCommand.Connection = connection.sqliteConnection;
			return sqliteCommand.ExecuteScalar();
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			sqliteCommand.Connection = connection.sqliteConnection;
			return sqliteCommand.ExecuteReader(behavior);
		}
	}

	internal class OleDbDataAdapter : DbDataAdapter
	{
		internal event EventHandler<RowUpdatingEventArgs> RowUpdating;

		public OleDbDataAdapter()
		{
		}

		public OleDbDataAdapter(OleDbCommand selectCommand)
		{
			SelectCommand = selectCommand;
		}

		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			if(RowUpdating!=null)
			{
				RowUpdating(this,value);
			}
		}
	}

	/// <summary>
	/// Builds the insert, update and delete commands of an adapter from its select command, with
	/// the key columns alone in the WHERE clause.
	/// </summary>
	internal class OleDbCommandBuilder : DbCommandBuilder
	{
		public OleDbCommandBuilder(OleDbDataAdapter adapter)
		{
			QuotePrefix = "[";
			QuoteSuffix = "]";
			ConflictOption = ConflictOption.OverwriteChanges;
			DataAdapter = adapter;
		}

		/// <summary>
		/// A parameter is reused when the commands are built again, so its type is set anew from
		/// the column it stands for.
		/// </summary>
		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
		{
			parameter.DbType = (DbType)(int)row[SchemaTableColumn.ProviderType];
		}

		protected override string GetParameterName(int parameterOrdinal)
		{
			return "@p"+parameterOrdinal;
		}

		protected override string GetParameterName(string parameterName)
		{
			return "@"+parameterName;
		}

		protected override string GetParameterPlaceholder(int parameterOrdinal)
		{
			return "@p"+parameterOrdinal;
		}

		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			if(adapter==DataAdapter)
			{
				((OleDbDataAdapter)adapter).RowUpdating -= new EventHandler<RowUpdatingEventArgs>(updatingHandler);
			}
			else
			{
				((OleDbDataAdapter)adapter).RowUpdating += new EventHandler<RowUpdatingEventArgs>(updatingHandler);
			}
		}

		private void updatingHandler(object sender, RowUpdatingEventArgs e)
		{
			RowUpdatingHandler(e);
		}
	}
}
