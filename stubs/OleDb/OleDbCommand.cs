// Stand-in for System.Data.OleDb (Windows-only): OleDbCommand, OleDbParameter(Collection) and OleDbType; a command rewrites its SQL Server SQL and hands on to Microsoft.Data.Sqlite.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb;

/// <summary>
/// Runs its SQL Server text on the connection's SQLite database after <see cref="SqlServerDialect"/> has
/// rewritten it. Positional "?" markers take the parameters in order, as OLE DB does; names are ignored.
/// Results are typed the way the OLE DB provider types SQL Server columns (see <see cref="ResultLoader"/>).
/// </summary>
public sealed class OleDbCommand : DbCommand {
	OleDbConnection connection;
	readonly OleDbParameterCollection parameters = new();

	public OleDbCommand() { }

	public OleDbCommand(string cmdText) {
		CommandText = cmdText;
	}

	public OleDbCommand(string cmdText, OleDbConnection connection) {
		CommandText = cmdText;
		this.connection = connection;
	}

	public override string CommandText { get; set; } = "";
	public override int CommandTimeout { get; set; } = 30;
	public override CommandType CommandType { get; set; } = CommandType.Text;
	public override bool DesignTimeVisible { get; set; }
	public override UpdateRowSource UpdatedRowSource { get; set; }

	public new OleDbConnection Connection {
		get => connection;
		set => connection = value;
	}

	public new OleDbParameterCollection Parameters => parameters;

	protected override DbConnection DbConnection {
		get => connection;
		set => connection = (OleDbConnection)value;
	}

	protected override DbParameterCollection DbParameterCollection => parameters;

	protected override DbTransaction DbTransaction {
		get => null;
		set {
			if (value != null) {
				throw new NotSupportedException("The OleDb stand-in does not support transactions.");
			}
		}
	}

	public override int ExecuteNonQuery() {
		using SqliteCommand command = CreateSqliteCommand("ExecuteNonQuery");
		return Run(command.ExecuteNonQuery);
	}

	/// <summary>The first column of the first row, typed as in a filled DataTable (e.g. COUNT(*) as Int32); null when there is no row.</summary>
	public override object ExecuteScalar() {
		DataTable table = Query("ExecuteScalar")[0];
		return table.Rows.Count > 0 && table.Columns.Count > 0 ? table.Rows[0][0] : null;
	}

	/// <summary>The rows are read at once; the reader hands out the typed values (a DataTableReader).</summary>
	protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) {
		List<DataTable> tables = Query("ExecuteReader");
		if ((behavior & CommandBehavior.CloseConnection) != 0) {
			connection.Close();
		}
		return new DataTableReader(tables.ToArray());
	}

	public override void Prepare() { }

	public override void Cancel() { }

	protected override DbParameter CreateDbParameter() => new OleDbParameter();

	List<DataTable> Query(string method) {
		using SqliteCommand command = CreateSqliteCommand(method);
		return Run(() => {
			using SqliteDataReader reader = command.ExecuteReader();
			return ResultLoader.Load(reader);
		});
	}

	SqliteCommand CreateSqliteCommand(string method) {
		if (connection == null) {
			throw new InvalidOperationException(method + ": Connection property has not been initialized.");
		}
		if (connection.State != ConnectionState.Open) {
			throw new InvalidOperationException(method + " requires an open and available Connection. The connection's current state is closed.");
		}
		if (CommandType != CommandType.Text) {
			throw new NotSupportedException("The OleDb stand-in runs CommandType.Text only.");
		}
		string sql = SqlServerDialect.Rewrite(CommandText, out int markers);
		if (parameters.Count < markers) {
			throw new OleDbException("No value given for one or more required parameters.");
		}
		SqliteCommand command = connection.Inner.CreateCommand();
		command.CommandText = sql;
		command.CommandTimeout = CommandTimeout;
		for (int index = 0; index < markers; index++) {
			command.Parameters.AddWithValue(SqlServerDialect.ParameterName(index), ToSqlite(parameters[index].Value));
		}
		return command;
	}

	/// <summary>GUIDs and dates are stored as text in the forms SQLLiteral writes them in SQL, so both compare alike.</summary>
	static object ToSqlite(object value) => value switch {
		null => DBNull.Value,
		Guid guid => guid.ToString(),
		DateTime date => date.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture),
		_ => value,
	};

	static T Run<T>(Func<T> action) {
		try {
			return action();
		}
		catch (SqliteException exception) {
			throw new OleDbException(exception.Message, exception);
		}
	}
}

/// <summary>
/// Reads SQLite results into DataTables with the column types the OLE DB provider gives SQL Server columns:
/// by declared type (uniqueidentifier as Guid, datetime/date as DateTime, bit as Boolean, decimal/money as
/// Decimal, bigint as Int64, ...), and, where SQLite names no type (expressions, int/integer, text, real),
/// by the values: whole numbers as Int32 (e.g. COUNT(*)), or Int64 when one does not fit.
/// </summary>
static class ResultLoader {
	public static List<DataTable> Load(SqliteDataReader reader) {
		List<DataTable> tables = [];
		do {
			tables.Add(LoadOne(reader));
		} while (reader.NextResult());
		return tables;
	}

	static DataTable LoadOne(SqliteDataReader reader) {
		int count = reader.FieldCount;
		string[] typeNames = null;
		Type[] declared = new Type[count];
		List<object[]> rows = [];
		while (reader.Read()) {
			if (typeNames == null) {
				typeNames = TypeNames(reader);
				for (int index = 0; index < count; index++) {
					declared[index] = Declared(typeNames[index]);
				}
			}
			object[] row = new object[count];
			for (int index = 0; index < count; index++) {
				row[index] = reader.IsDBNull(index) ? DBNull.Value : declared[index] == null ? reader.GetValue(index) : Typed(reader, index, declared[index]);
			}
			rows.Add(row);
		}
		if (typeNames == null) {
			typeNames = TypeNames(reader);
			for (int index = 0; index < count; index++) {
				declared[index] = Declared(typeNames[index]);
			}
		}
		DataTable table = new();
		for (int index = 0; index < count; index++) {
			Type type = declared[index] ?? FromValues(rows, index, typeNames[index]);
			string name = reader.GetName(index);
			name = name.Length > 0 ? name : "Column" + (index + 1);
			string unique = name;
			for (int suffix = 1; table.Columns.Contains(unique); suffix++) {
				unique = name + suffix;
			}
			table.Columns.Add(unique, type);
		}
		table.BeginLoadData();
		foreach (object[] row in rows) {
			table.LoadDataRow(row, true);
		}
		table.EndLoadData();
		return table;
	}

	static string[] TypeNames(SqliteDataReader reader) {
		string[] names = new string[reader.FieldCount];
		for (int index = 0; index < names.Length; index++) {
			try {
				names[index] = reader.GetDataTypeName(index);
			}
			catch (InvalidOperationException) {
				names[index] = "";
			}
		}
		return names;
	}

	/// <summary>The .NET type of a declared SQL Server column type; null where the values decide.</summary>
	static Type Declared(string typeName) => BaseName(typeName) switch {
		"uniqueidentifier" => typeof(Guid),
		"date" or "datetime" or "datetime2" or "smalldatetime" => typeof(DateTime),
		"bit" or "boolean" => typeof(bool),
		"decimal" or "numeric" or "money" or "smallmoney" => typeof(decimal),
		"bigint" => typeof(long),
		"smallint" => typeof(short),
		"tinyint" => typeof(byte),
		"float" or "double" => typeof(double),
		"char" or "nchar" or "varchar" or "nvarchar" or "ntext" or "xml" => typeof(string),
		"binary" or "varbinary" or "image" => typeof(byte[]),
		_ => null,
	};

	/// <summary>The first word of a declared type, lower case: "int" of "INT IDENTITY(1,1)", "nvarchar" of "nvarchar(50)".</summary>
	static string BaseName(string typeName) => Regex.Match(typeName ?? "", @"^\s*(\w+)").Groups[1].Value.ToLowerInvariant();

	static object Typed(SqliteDataReader reader, int index, Type type) =>
		type == typeof(Guid) ? reader.GetGuid(index)
		: type == typeof(DateTime) ? reader.GetDateTime(index)
		: type == typeof(bool) ? reader.GetBoolean(index)
		: type == typeof(decimal) ? reader.GetDecimal(index)
		: type == typeof(long) ? reader.GetInt64(index)
		: type == typeof(short) ? reader.GetInt16(index)
		: type == typeof(byte) ? reader.GetByte(index)
		: type == typeof(double) ? reader.GetDouble(index)
		: type == typeof(string) ? reader.GetString(index)
		: reader.GetFieldValue<byte[]>(index);

	/// <summary>Types a column from its SQLite values (long, double, string, byte[]) and converts them to it.</summary>
	static Type FromValues(List<object[]> rows, int index, string typeName) {
		HashSet<Type> kinds = [];
		bool fitsInt32 = true;
		foreach (object[] row in rows) {
			object value = row[index];
			if (value != DBNull.Value) {
				kinds.Add(value.GetType());
				fitsInt32 &= value is not long number || number is >= int.MinValue and <= int.MaxValue;
			}
		}
		Type type = kinds.Count switch {
			0 => BaseName(typeName) switch {
				"int" or "integer" => typeof(int),
				"real" => typeof(double),
				_ => typeof(string),
			},
			1 when kinds.Contains(typeof(long)) => fitsInt32 ? typeof(int) : typeof(long),
			1 => kinds.First(),
			2 when kinds.Contains(typeof(long)) && kinds.Contains(typeof(double)) => typeof(double),
			_ => typeof(object),
		};
		if (type == typeof(int) || type == typeof(double)) {
			foreach (object[] row in rows) {
				if (row[index] != DBNull.Value) {
					row[index] = Convert.ChangeType(row[index], type, CultureInfo.InvariantCulture);
				}
			}
		}
		return type;
	}
}

/// <summary>A parameter; it binds by position to the "?" markers of the command text.</summary>
public sealed class OleDbParameter : DbParameter {
	public OleDbType OleDbType { get; set; }
	public override DbType DbType { get; set; }
	public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
	public override bool IsNullable { get; set; }
	public override string ParameterName { get; set; } = "";
	public override string SourceColumn { get; set; } = "";
	public override bool SourceColumnNullMapping { get; set; }
	public override int Size { get; set; }
	public override object Value { get; set; }
	public override void ResetDbType() => DbType = default;
}

public sealed class OleDbParameterCollection : DbParameterCollection {
	readonly List<OleDbParameter> items = [];

	internal OleDbParameterCollection() { }

	public OleDbParameter Add(OleDbParameter value) {
		items.Add(value);
		return value;
	}

	public override int Add(object value) {
		items.Add((OleDbParameter)value);
		return items.Count - 1;
	}

	public override void AddRange(Array values) {
		foreach (object value in values) {
			Add(value);
		}
	}

	public override int Count => items.Count;
	public override object SyncRoot => ((ICollection)items).SyncRoot;
	public override void Clear() => items.Clear();
	public override bool Contains(object value) => items.Contains(value as OleDbParameter);
	public override bool Contains(string value) => IndexOf(value) >= 0;
	public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
	public override IEnumerator GetEnumerator() => items.GetEnumerator();
	public override int IndexOf(object value) => items.IndexOf(value as OleDbParameter);
	public override int IndexOf(string parameterName) => items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
	public override void Insert(int index, object value) => items.Insert(index, (OleDbParameter)value);
	public override void Remove(object value) => items.Remove(value as OleDbParameter);
	public override void RemoveAt(int index) => items.RemoveAt(index);
	public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
	protected override DbParameter GetParameter(int index) => items[index];
	protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
	protected override void SetParameter(int index, DbParameter value) => items[index] = (OleDbParameter)value;
	protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = (OleDbParameter)value;
}

/// <summary>The OLE DB type codes the library sets (values as in System.Data.OleDb).</summary>
public enum OleDbType {
	LongVarBinary = 205,
}
