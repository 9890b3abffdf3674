/*
 * Builds qualified object names of the form database.schema.table.column for SQL text.
 * SQLNameQualifierEx takes a database type at construction and brackets each part only for
 * MSSQLSERVER and MSACCESS. Its public overloads choose which parts to pass and funnel into the
 * private QualifiedName overloads, which drop an empty leading part and return an empty string
 * when the last part is empty. SQLNameQualifier is a static form that always brackets and writes
 * an empty schema as "..". SQLQualifiers supplies the parts, with a table alias taking precedence
 * for columns.
 */
using System;
using Silver.Security;

namespace Silver.BusinessEntities
{
	public class SQLNameQualifierEx
	{
		private string oleDBType = "";

		// ctor's
		public SQLNameQualifierEx(string oleDBType)
		{
			this.oleDBType = oleDBType;
		}

		// public methods
		public string QualifyColumnName(string columnName)
		{
			return QualifiedName(columnName);
		}
		public string QualifyColumnName(string tableName, string columnName)
		{
			return QualifiedName(tableName, columnName);
		}
		public string QualifyColumnName(string schemaName, string tableName, string columnName)
		{
			// An empty or null schema falls back to table.column.
			if (schemaName != null && schemaName.Length > 0) return QualifiedName(schemaName, tableName, columnName);
			return QualifiedName(tableName, columnName);
		}
		public string QualifyColumnName(string databaseName, string schemaName, string tableName, string columnName)
		{
			if (databaseName != null && databaseName.Length > 0)
			{
				if (schemaName != null && schemaName.Length > 0) return QualifiedName(databaseName, schemaName, tableName, columnName);
				// The empty schema is delimited to "", so SQL Server gets "[db]..[t].[c]".
				return QualifiedName(databaseName, "", tableName, columnName);
			}
			// Without a database the schema may still be empty, and the three-part QualifiedName
			// then drops it.
			return QualifiedName(schemaName, tableName, columnName);
		}

		public string QualifyColumnName(SQLQualifiers qualifiers, string columnName)
		{
			if (qualifiers != null)
			{
				// An alias wins over every other part; each field read here must be non-null, or
				// Length throws.
				if (qualifiers.TableAlias.Length > 0) return QualifiedName(qualifiers.TableAlias, columnName);
				// A database without a schema still takes the four-part form, giving
				// "[db]..[t].[c]".
				if (qualifiers.DatabaseName.Length > 0) return QualifiedName(qualifiers.DatabaseName, qualifiers.SchemaName, qualifiers.TableName, columnName);
				if (qualifiers.SchemaName.Length > 0) return QualifiedName(qualifiers.SchemaName, qualifiers.TableName, columnName);
				if (qualifiers.TableName.Length > 0) return QualifiedName(qualifiers.TableName, columnName);
			}
			return QualifiedName(columnName);
		}

		public string QualifyTableName(string tableName)
		{
			return QualifiedName(tableName);
		}
		public string QualifyTableName(string schemaName, string tableName)
		{
			if (schemaName != null && schemaName.Length > 0) return QualifiedName(schemaName, tableName);
			return QualifiedName(tableName);
		}
		public string QualifyTableName(string databaseName, string schemaName, string tableName)
		{
			if (databaseName != null && databaseName.Length > 0)
			{
				if (schemaName != null && schemaName.Length > 0) return QualifiedName(databaseName, schemaName, tableName);
				return QualifiedName(databaseName, "", tableName);
			}
			return QualifiedName(schemaName, tableName);
		}
		public string QualifyTableName(SQLQualifiers qualifiers)
		{
			// Unlike the column overload, this has no null check on qualifiers.
			return this.QualifiedName(qualifiers.DatabaseName, qualifiers.SchemaName, qualifiers.TableName);
		}
		public string QualifyTableName(SQLQualifiers qualifiers, string tableName)
		{
			return this.QualifiedName(qualifiers.DatabaseName, qualifiers.SchemaName, tableName);
		}

		public string QualifyConstraintName(string constraintName)
		{
			return QualifiedName(constraintName);
		}
		public string QualifyIndexName(string indexName)
		{
			return QualifiedName(indexName);
		}

		// private methods
		private string QualifiedName(string name1)
		{
			// An empty name gives an empty result rather than empty brackets.
			if (name1 == null || name1.Length == 0) return "";
			return DelimitedName(name1);
		}
		private string QualifiedName(string name1, string name2)
		{
			// The last part decides: with it empty the whole name is "", so ("t", "") gives "".
			if (name2 == null || name2.Length == 0) return "";
			if (name1 == null || name1.Length == 0) return QualifiedName(name2);
			return DelimitedName(name1) + "." + DelimitedName(name2);
		}
		private string QualifiedName(string name1, string name2, string name3)
		{
			if (name3 == null || name3.Length == 0) return "";
			// Only an empty first part is dropped; an empty middle part stays as an empty slot,
			// giving "a..c".
			if (name1 == null || name1.Length == 0) return QualifiedName(name2, name3);
			return DelimitedName(name1) + "." + DelimitedName(name2) + "." + DelimitedName(name3);
		}
		private string QualifiedName(string name1, string name2, string name3, string name4)
		{
			if (name4 == null || name4.Length == 0) return "";
			if (name1 == null || name1.Length == 0) return QualifiedName(name2, name3, name4);
			return DelimitedName(name1) + "." + DelimitedName(name2) + "." + DelimitedName(name3) + "." + DelimitedName(name4);
		}
		private string DelimitedName(string name)
		{
			if (name == null || name.Length == 0) return "";
			else
			{
				// Names containing parentheses, such as function calls, are left unbracketed; for
				// database types other than SQL Server and Access names are never bracketed.
				if (name.IndexOf('(') < 0 && 
					name.IndexOf(')') < 0)
					if (this.oleDBType == OLEDBTYPES.MSSQLSERVER || this.oleDBType == OLEDBTYPES.MSACCESS) return "[" + name + "]";
				return name;
			}
		}
	}

	public class SQLNameQualifier
	{
		public SQLNameQualifier()
		{
		}
		// table and column qualifiers

		public static string QualifyColumnName(string columnName)
		{
			// The static form always brackets, whatever the database.
			return string.Format("[{0}]", columnName);
		}

		public static string QualifyColumnName(string tableName, string columnName)
		{
			return string.Format("[{0}].[{1}]", tableName, columnName);
		}

		public static string QualifyColumnName(string schemaName, string tableName, string columnName)
		{
			if (schemaName != null && schemaName.Length > 0) return string.Format("[{0}].[{1}].[{2}]", schemaName, tableName, columnName);
			return QualifyColumnName(tableName, columnName);
		}

		public static string QualifyColumnName(string databaseName, string schemaName, string tableName, string columnName)
		{
			if (databaseName != null && databaseName.Length > 0)
			{
				if (schemaName != null && schemaName.Length > 0) return string.Format("[{0}].[{1}].[{2}].[{3}]", databaseName, schemaName, tableName, columnName);
				// ".." leaves the schema slot empty between database and table.
				return string.Format("[{0}]..[{1}].[{2}]", databaseName, tableName, columnName);
			}
			// With no database this falls to the three-part overload, which drops an empty schema.
			return QualifyColumnName(schemaName, tableName, columnName);
		}

		public static string QualifyColumnName(SQLQualifiers qualifiers, string columnName)
		{
			if (qualifiers != null)
			{
				// Same precedence as the instance version: alias, then database, schema, table.
				if (qualifiers.TableAlias.Length > 0) return QualifyColumnName(qualifiers.TableAlias, columnName);
				if (qualifiers.DatabaseName.Length > 0) return QualifyColumnName(qualifiers.DatabaseName, qualifiers.SchemaName, qualifiers.TableName, columnName);
				if (qualifiers.SchemaName.Length > 0) return QualifyColumnName(qualifiers.SchemaName, qualifiers.TableName, columnName);
				if (qualifiers.TableName.Length > 0) return QualifyColumnName(qualifiers.TableName, columnName);
			}
			return QualifyColumnName(columnName);
		}

		public static string QualifyTableName(string tableName)
		{
			return string.Format("[{0}]", tableName);
		}

		public static string QualifyTableName(string schemaName, string tableName)
		{
			if (schemaName != null && schemaName.Length > 0) return string.Format("[{0}].[{1}]", schemaName, tableName);
			return QualifyTableName(tableName);
		}

		public static string QualifyTableName(string databaseName, string schemaName, string tableName)
		{
			if (databaseName != null && databaseName.Length > 0)
			{
				if (schemaName != null && schemaName.Length > 0) return string.Format("[{0}].[{1}].[{2}]", databaseName, schemaName, tableName);
				// The table-name form also writes an empty schema as "..".
				return string.Format("[{0}]..[{1}]", databaseName, tableName);
			}
			return QualifyTableName(schemaName, tableName);
		}

		public static string QualifyTableName(SQLQualifiers qualifiers)
		{
			// No null check here; a null qualifiers throws.
			return QualifyTableName(qualifiers.DatabaseName, qualifiers.SchemaName, qualifiers.TableName);
		}
		public static string QualifyTableName(SQLQualifiers qualifiers, string tableName)
		{
			return QualifyTableName(qualifiers.DatabaseName, qualifiers.SchemaName, tableName);
		}

	}
}
