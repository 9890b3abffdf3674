using System;
using System.Data;
using System.Data.OleDb;

using Silver.Core;
using Silver.Configuration;

namespace Silver.BusinessEntities;
/// <summary>
/// Provides the ability to retrieve properties for those domains with an OleDB connection.
/// </summary>
public class SilverOleDBProperties : SilverDomainPropertiesBase {
	/// <summary>
	/// Initialize the class with the specified domain and identifier.
	/// </summary>
	public SilverOleDBProperties(string domain, string identifier) : base("OleDB", domain, identifier) { }
	/// <summary>
	/// Retrieves the OleDB-based information about the domain.
	/// </summary>
	public void GetProperties(SilverSolutionDomainOleDB domainOleDBConfig) {
		// Both overloads share one private reader, which runs the server query at most once per
		// instance.
		GetProperties(domainOleDBConfig.OleDBType, domainOleDBConfig.ConnectionString);
	}
	public void GetProperties(SilverSolutionDomainESE domainESEConfig) {
		GetProperties(domainESEConfig.OleDBType, domainESEConfig.OleDBConnectionString);
	}
	/// <summary>
	/// Returns if the SilverDomainPropertieBase is compatible with "this" one. The SilverDomainPropertyBase
	/// is compatible if its a SilverOleDBProperty and the server names match.
	/// </summary>
	public override bool Compatible(SilverDomainPropertiesBase propertiesBase) {
		// The base check wins; otherwise two instances merge only for the same base domain,
		// provider type and server name, and never when either one carries credentials.
		bool compatible = base .Compatible(propertiesBase);
		if (!compatible) {
			if (this.GetType().FullName == propertiesBase.GetType().FullName) {
				SilverOleDBProperties silverDomainOleDBPropertyNew = (SilverOleDBProperties)propertiesBase;
				// If security properties then the domain properties only get get merged if they
				// are the same security properties.
				if (securityProperties || silverDomainOleDBPropertyNew.securityProperties) {
					compatible = false;
				}
				else if (this.BaseDomain == silverDomainOleDBPropertyNew.BaseDomain) {
					if (this.OleDBType == silverDomainOleDBPropertyNew.OleDBType) {
						compatible = (this.ServerName == silverDomainOleDBPropertyNew.ServerName);
					}
				}
			}
		}
		return (compatible);
	}
	/// <summary>
	/// OLEDB
	/// </summary>
	string oleDBType = "";
	bool readAllProperties = false;
	/// <summary>
	/// Name of server. This value cannot be hard coded from the connection string. A Server name setting
	/// may not have been explicitly given for local instance. If "SERVER=;" appears in the connection
	/// string, the server name is be determined via the current database connecC and then server name updated.
	/// </summary>
	string serverName = "";
	string databaseName = "";
	string schemaName = "";
	/// <summary>
	/// Collation of server instance
	/// </summary>
	string serverCollation = "";
	string databaseCollation = "";
	bool securityProperties = false;
	MSSQLServerEngineEdition msSqlServerEngineEdition = MSSQLServerEngineEdition.Unknown;
	/// <summary>
	/// Once readAllProperties is set, later calls return at once and keep the first results, even
	/// for a different connection string.
	/// </summary>
	void GetProperties(string oleDBType, string oleDBConnectionString) {
		if (readAllProperties) {
			return;
		}
		// Every field is reset first so a failed or partial read never mixes old and new values.
		this.oleDBType = oleDBType;
		serverName = "";
		databaseName = "";
		schemaName = "";
		serverCollation = "";
		databaseCollation = "";
		securityProperties = false;
		msSqlServerEngineEdition = MSSQLServerEngineEdition.Unknown;
		if (oleDBConnectionString == null || oleDBConnectionString.Length == 0) {
			Errors.Add(new Error("SilverOleDBProperties: ConnectionString is empty"));
			return;
		}
		// DataSource and Database are read from the connection string before any query, so they
		// stand if the query fails or the provider is not SQL Server.
		using (OleDbConnection connection = new (oleDBConnectionString)) {
			// Determine the server name as given in connection string, not necessarily from SQL.
			serverName = connection.DataSource;
			// Determine the site database as given in connection string, not necessarily from SQL.
			databaseName = connection.Database;
			if (oleDBType == OLEDBTYPES.MSSQLSERVER) {
				SilverQueryBuilder silverQueryBuilder = new (oleDBType); {
					silverQueryBuilder.AppendSelect("@@SERVERNAME as Server_Name");
					silverQueryBuilder.AppendSelect("DB_NAME() as Database_Name");
					silverQueryBuilder.AppendSelect(string.Format("CONVERT(varchar, SERVERPROPERTY({0})) AS ServerCollation", SQLLiteral.LiteralString("collation")));
					silverQueryBuilder.AppendSelect(string.Format("CONVERT(varchar, DATABASEPROPERTYEX(DB_NAME(), {0})) AS DatabaseCollation", SQLLiteral.LiteralString("collation")));
					silverQueryBuilder.AppendSelect("SCHEMA_NAME() AS SchemaName");
					// EngineEdition goes through the two-argument AppendSelect so the alias
					// keyword follows the provider's rules.
					silverQueryBuilder.AppendSelect(string.Format("CONVERT(int, SERVERPROPERTY({0}))", SQLLiteral.LiteralString("EngineEdition")), "EngineEdition");
				}
				DataSet _dataSet = new ();
				try {
					OleDbCommand _command = new (silverQueryBuilder.SQL, connection);
					connection.Open();
					OleDbDataAdapter _adapter = new (_command);
					_ = _adapter.Fill(_dataSet);
					connection.Close();
					// Values are applied only when exactly one row comes back; otherwise the
					// connection-string values stand.
					if (_dataSet.Tables[0].Rows.Count == 1) {
						DataRow _dataRow = _dataSet.Tables[0].Rows[0];
						if (_dataRow["Server_Name"] != null) {
							serverName = _dataRow["Server_Name"].ToString();
						}
						if (_dataRow["Database_Name"] != null) {
							databaseName = _dataRow["Database_Name"].ToString();
						}
						if (_dataRow["SchemaName"] != null) {
							schemaName = _dataRow["SchemaName"].ToString();
						}
						if (_dataRow["ServerCollation"] != null) {
							serverCollation = _dataRow["ServerCollation"].ToString();
						}
						if (_dataRow["DatabaseCollation"] != null) {
							databaseCollation = _dataRow["DatabaseCollation"].ToString();
						}
						if (_dataRow["EngineEdition"] != null) {
							// The cast unboxes the column value straight to the enum, so it relies
							// on CONVERT(int, ...) giving an Int32.
							msSqlServerEngineEdition = (MSSQLServerEngineEdition)_dataRow["EngineEdition"];
						}
					}
				}
				catch (Exception) {
					Errors.Add(new Error("Error retrieving server and database properties [" + databaseName + "]"));
				}
				// Set only for SQL Server, so other providers re-read the connection string on
				// every call.
				readAllProperties = true;
			}
			OleDBConnectionString _oleDBConnectionString = new (oleDBType);
			_oleDBConnectionString.Parse(oleDBConnectionString);
			// Fallback order is Server, then Data Source for the server, and Database, then
			// Initial Catalog for the database.
			if (serverName.Length == 0) {
				serverName = _oleDBConnectionString.Value("Server");
			}
			if (databaseName.Length == 0) {
				databaseName = _oleDBConnectionString.Value("Database");
			}
			if (serverName.Length == 0) {
				serverName = _oleDBConnectionString.Value("Data Source");
			}
			if (databaseName.Length == 0) {
				databaseName = _oleDBConnectionString.Value("Initial Catalog");
			}
			// Any credential keyword marks these as security properties, which Compatible then
			// never merges.
			securityProperties = _oleDBConnectionString.Contains("User Id") || _oleDBConnectionString.Contains("Password") || _oleDBConnectionString.Contains("Uid") || _oleDBConnectionString.Contains("Pwd");
		}
	}
	public string OleDBType {
		get {
			return oleDBType;
		}
	}
	public string ServerName {
		get {
			return serverName;
		}
	}
	public string DatabaseName {
		get {
			return databaseName;
		}
	}
	public string SchemaName {
		get {
			return schemaName;
		}
	}
	public string ServerCollation {
		get {
			return serverCollation;
		}
	}
	public string DatabaseCollation {
		get {
			return databaseCollation;
		}
	}
}
