using System;
using System.Data.OleDb;
using Silver.Core;

namespace Silver.BusinessEntities;
public class SilverOleDBController {
	/// <summary>
	/// Returns true only when a trusted SSPI connection to the master catalog opens and answers a
	/// trivial query; any failure is recorded in Errors and false is returned.
	/// </summary>
	public bool ValidateDatabaseServer(string serverName, string oleDBType) {
		bool databaseConnected = false;
		// We need to connect to an actual database in order to make sure that we can 
		// connect to ther server. If the database connection does not exist the whole
		// connection will fail. Is there a better way of doing this? Youca connect to
		// the default database but can you rely on that?
		string connectionString = "Provider=SQLOLEDB;Data Source=" + serverName + ";Integrated Security=SSPI;Initial Catalog=master";
		try {
			// The SQLOLEDB provider is always used here, whatever oleDBType says.
			OleDbConnection connection = new (connectionString);
			OleDbCommand command = new ("select 1", connection);
			connection.Open();
			command.ExecuteScalar();
			connection.Close();
			databaseConnected = true;
		}
		catch (Exception exception) {
			errors.Add(new Error(string.Format("Database server [{0}]: {1}", serverName, exception.Message)));
		}
		return databaseConnected;
	}
	/// <summary>
	/// Create a table specified in the tableName parameter given the
	/// column specifications in the colums parameter.
	/// </summary>
	public bool CreateTable(string tableName, string colums, string connectionString) {
		// Returns false and records the provider message in Errors when opening the connection or
		// running CREATE TABLE throws.
		bool tableCreated = false;
		try {
			OleDbConnection connection = new (connectionString);
			connection.Open();
			OleDbCommand command = new ();
			command.Connection = connection;
			// Closing brackets in the name are doubled so the name stays inside one bracketed
			// identifier, e.g. a]b becomes [a]]b]; the column text is passed through as given.
			command.CommandText = "CREATE TABLE [" + tableName?.Replace("]", "]]") + "](" + colums + ")";
			command.ExecuteNonQuery();
			command.Connection.Close();
			tableCreated = true;
		}
		catch (Exception exception) {
			errors.Add(new Error("Error creating table: " + exception.Message));
		}
		return tableCreated;
	}
	public Errors Errors {
		get {
			return errors;
		}
	}
	Errors errors = [];
}
