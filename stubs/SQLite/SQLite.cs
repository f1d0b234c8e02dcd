// Replacement for the SQLite plugin the SDK used, over Microsoft.Data.Sqlite.
// Each thread opens its own SQLiteDatabase; every failure throws.
using Microsoft.Data.Sqlite;

public class SQLiteDatabase
{
	internal SqliteConnection connection;

	/// <summary>
	/// Opens the database file, creating it when it does not exist. Pooling is off, so a file
	/// deleted after Close is not reused through a pooled connection.
	/// </summary>
	public void Open(string path)
	{
		connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
		connection.Open();
	}

	public void Close()
	{
		if (connection != null) {
			connection.Dispose();
			connection = null;
		}
	}
}

public class SQLiteQuery
{
	private SqliteCommand command;
	private SqliteDataReader reader;

	public SQLiteQuery(SQLiteDatabase db, string sql)
	{
		command = db.connection.CreateCommand();
		command.CommandText = sql;
	}

	/// <summary>
	/// Runs the statement on the first call; returns true while a result row is at hand.
	/// </summary>
	public bool Step()
	{
		if (reader == null) {
			reader = command.ExecuteReader();
		}
		return reader.Read();
	}

	/// <summary>
	/// The named column of the current row; throws when there is no row.
	/// </summary>
	public string GetString(string column)
	{
		return reader.GetString(reader.GetOrdinal(column));
	}

	public void Release()
	{
		if (reader != null) {
			reader.Dispose();
			reader = null;
		}
		command.Dispose();
	}
}
