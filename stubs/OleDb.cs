// Stand-in for the Jet OLE DB provider behind System.Data.OleDb, and for ADOX's Catalog, neither of
// which exists here: the cache database is an SQLite file, reached through Mono.Data.Sqlite. Only
// the members that the core calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		private readonly string file;
		private SqliteConnection connection;

		public OleDbConnection(string connectionString)
		{
			file = DataSource(connectionString);
		}

		/// <summary>The file named by "Data Source=" in a Jet connection string.</summary>
		internal static string DataSource(string connectionString)
		{
			return Regex.Match(connectionString, @"Data Source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
		}

		/// <summary>Like Jet, opens only a database file that exists.</summary>
		public void Open()
		{
			if(!File.Exists(file))
				throw new FileNotFoundException("Could not find file '" + file + "'.", file);
			connection = new SqliteConnection("Data Source=" + file);
			connection.Open();
		}

		public void Close()
		{
			if(connection != null)
				connection.Close();
			connection = null;
		}

		public OleDbCommand CreateCommand()
		{
			return new OleDbCommand(this);
		}

		internal SqliteCommand Prepare(string jetSql, List<object> values)
		{
			if(connection == null)
				throw new InvalidOperationException("The connection is not open.");
			// Parameters bind by position, for ? and for @name alike; Jet's functions become SQLite's.
			string sql = Regex.Replace(jetSql, @"@\w+", "?");
			sql = Regex.Replace(sql, @"\bucase\(", "upper(", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\bnow\(\)", "datetime('now')", RegexOptions.IgnoreCase);
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			foreach(object value in values)
				command.Parameters.Add(new SqliteParameter { Value = value });
			return command;
		}
	}

	public class OleDbCommand
	{
		private readonly OleDbConnection connection;

		internal OleDbCommand(OleDbConnection connection)
		{
			this.connection = connection;
			Parameters = new OleDbParameterCollection();
		}

		public string CommandText { get; set; }

		public OleDbParameterCollection Parameters { get; private set; }

		public int ExecuteNonQuery()
		{
			using(SqliteCommand command = connection.Prepare(CommandText, Parameters.Values))
				return command.ExecuteNonQuery();
		}

		public OleDbDataReader ExecuteReader()
		{
			return new OleDbDataReader(connection.Prepare(CommandText, Parameters.Values));
		}
	}

	/// <summary>Values in the order they were added; their names play no part.</summary>
	public class OleDbParameterCollection
	{
		internal readonly List<object> Values = new List<object>();

		public void Add(string name, object value)
		{
			Values.Add(value);
		}

		public void AddWithValue(string name, object value)
		{
			Values.Add(value);
		}

		public void Clear()
		{
			Values.Clear();
		}
	}

	public class OleDbDataReader
	{
		private readonly SqliteCommand command;
		private readonly SqliteDataReader reader;

		internal OleDbDataReader(SqliteCommand command)
		{
			this.command = command;
			reader = command.ExecuteReader();
		}

		public bool Read()
		{
			return reader.Read();
		}

		public bool IsDBNull(int i)
		{
			return reader.IsDBNull(i);
		}

		public string GetString(int i)
		{
			return reader.GetString(i);
		}

		public void Close()
		{
			reader.Close();
			command.Dispose();
		}
	}
}

namespace ADOX
{
	public class Catalog
	{
		/// <summary>Makes the empty database file named by "Data Source=".</summary>
		public void Create(string connectionString)
		{
			SqliteConnection.CreateFile(System.Data.OleDb.OleDbConnection.DataSource(connectionString));
		}
	}
}
