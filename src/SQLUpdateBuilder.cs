/*
 * Builds an UPDATE statement from a SET list of name = literal assignments and a WHERE clause
 * ANDing equality on each primary-key column, then passes it to profiling.
 */
namespace Silver.BusinessEntities;
public class SQLUpdateBuilder : SQLStatementBuilder {
	private string tableName;
	private SQLColumns columns;
	private SQLColumns primaryKeyColumns;
	public SQLUpdateBuilder(string oleDBType) : base(oleDBType) {
		columns = new(oleDBType.ToUpper());
		// Both lists get the upper-cased provider type, which they stamp onto columns added
		// without one.
		primaryKeyColumns = new(oleDBType.ToUpper());
	}
	public override string Statement() {
		// Unlike the insert builder, columns with a null Value are not skipped; they render as
		// name = NULL.
		string sqlSet = string.Join(", ", columns.ConvertAll(p => p.AssignValue).ToArray());
		AndBuilder and = new();
		foreach (SQLColumn column in primaryKeyColumns) {
			and.AppendWhere(column.ColumnName, column.DataType, column.Value, "EQ");
		}
		string sql = string.Format("UPDATE {0} SET {1} WHERE {2}", tableName, sqlSet, and.SQL(oleDBType));
		SQLProfiling.ProfileStatement("UPDATE", tableName, sql);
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
	public SQLColumns PrimaryKeyColumns {
		get {
			return primaryKeyColumns;
		}
	}
}
