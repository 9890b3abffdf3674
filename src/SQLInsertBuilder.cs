/*
 * Builds an INSERT statement from the column list, with names and rendered literals in matching
 * order, then passes it to profiling.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silver.BusinessEntities;
public class SQLInsertBuilder : SQLStatementBuilder {
	private string tableName;
	private SQLColumns columns;
	public SQLInsertBuilder(string oleDBType) : base(oleDBType) {
		columns = new(oleDBType.ToUpper());
	}
	public override string Statement() {
		// Columns whose Value is null are left out entirely, while DBNull.Value is kept and
		// renders as NULL; filtering once keeps the name and value lists aligned.
		List<SQLColumn> _columns = columns.Where(x => x.Value != null).ToList();
		string sqlColumnNames = String.Join(", ", _columns.ConvertAll(p => p.ColumnName).ToArray());
		string sqlColumnValues = String.Join(", ", _columns.ConvertAll(p => p.ValueToSqlValue).ToArray());
		string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, sqlColumnNames, sqlColumnValues);
		SQLProfiling.ProfileStatement("INSERT", tableName, sql);
		return sql;
	}
	public string TableName {
		get {
			return tableName;
		}
		set {
			tableName = value;
		}
	}
	public SQLColumns Columns {
		get {
			return columns;
		}
	}
}
