// Stand-in for System.Data.OleDb (Windows-only): OleDbConnection and OleDbException; a connection keeps its OLE DB connection string and hands on to Microsoft.Data.Sqlite.
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb;

/// <summary>
/// Opens the SQLite database file named by "Data Source" (or "Server") of an OLE DB connection string;
/// Provider, Initial Catalog, Integrated Security and the rest are kept but not used to connect. The file
/// must exist: like a missing server, a missing file fails to open with an <see cref="OleDbException"/>.
/// </summary>
public sealed class OleDbConnection : DbConnection {
	string connectionString = "";
	SqliteConnection inner;

	public OleDbConnection() { }

	public OleDbConnection(string connectionString) {
		ConnectionString = connectionString;
	}

	public override string ConnectionString {
		get => connectionString;
		set => connectionString = value ?? "";
	}

	/// <summary>The "Data Source" (else "Server") value: the path of the SQLite database file.</summary>
	public override string DataSource => Value("Data Source") ?? Value("Server") ?? "";

	/// <summary>The "Initial Catalog" (else "Database") value, else the database file name without extension.</summary>
	public override string Database => Value("Initial Catalog") ?? Value("Database") ?? Path.GetFileNameWithoutExtension(DataSource);

	public override string ServerVersion => inner?.ServerVersion;

	public override ConnectionState State => inner?.State ?? ConnectionState.Closed;

	internal SqliteConnection Inner => inner;

	public override void Open() {
		if (inner != null) {
			throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
		}
		string path = DataSource;
		if (path.Trim().Length == 0 || !File.Exists(path)) {
			throw new OleDbException("Database file '" + path + "' does not exist or access denied.");
		}
		SqliteConnection connection = new(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadWrite, Pooling = false }.ToString());
		try {
			connection.Open();
			using (SqliteCommand check = new("PRAGMA schema_version", connection)) {
				check.ExecuteScalar(); // a file that is no database fails here, at open time
			}
		}
		catch (SqliteException exception) {
			connection.Dispose();
			throw new OleDbException(exception.Message, exception);
		}
		RegisterServerFunctions(connection, Path.GetFileNameWithoutExtension(path));
		inner = connection;
	}

	public override void Close() {
		inner?.Dispose();
		inner = null;
	}

	public override void ChangeDatabase(string databaseName) =>
		throw new NotSupportedException("The OleDb stand-in has one database per connection: its Data Source file.");

	protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
		throw new NotSupportedException("The OleDb stand-in does not support transactions.");

	protected override DbCommand CreateDbCommand() => new OleDbCommand { Connection = this };

	protected override void Dispose(bool disposing) {
		if (disposing) {
			Close();
		}
		base.Dispose(disposing);
	}

	string Value(string keyword) {
		DbConnectionStringBuilder builder = new() { ConnectionString = connectionString };
		return builder.TryGetValue(keyword, out object value) && value != null ? value.ToString() : null;
	}

	/// <summary>
	/// The SQL Server server-property functions, answered by the SQLite database file and engine
	/// (@@SERVERNAME is rewritten to SERVERNAME()).
	/// </summary>
	static void RegisterServerFunctions(SqliteConnection connection, string databaseName) {
		connection.CreateFunction("SERVERNAME", () => Environment.MachineName);
		connection.CreateFunction("DB_NAME", () => databaseName);
		connection.CreateFunction("SCHEMA_NAME", () => "main");
		connection.CreateFunction("SERVERPROPERTY", (string property) => (property ?? "").ToLowerInvariant() switch {
			"collation" => "BINARY", // SQLite's default collating sequence
			"engineedition" => 4, // SQL Server's number for a free, local engine (Express)
			_ => (object)null,
		});
		connection.CreateFunction("DATABASEPROPERTYEX", (string database, string property) =>
			!string.Equals(database, databaseName, StringComparison.OrdinalIgnoreCase) && !string.Equals(database, "main", StringComparison.OrdinalIgnoreCase)
				? null
				: (property ?? "").ToLowerInvariant() switch {
					"collation" => "BINARY",
					_ => null,
				});
	}
}

/// <summary>What the stand-in throws where the OLE DB provider reports an error: a database that cannot be opened or SQL that fails.</summary>
public sealed class OleDbException : DbException {
	internal OleDbException(string message, Exception innerException = null) : base(message, innerException) { }
}
