/*
 * Builds a DELETE statement whose WHERE clause ANDs an equality test on each primary-key column,
 * then passes it to profiling.
 */
namespace Silver.BusinessEntities;
public class SQLDeleteBuilder : SQLStatementBuilder {
	private string tableName;
	private SQLColumns primaryKeyColumns;
	public SQLDeleteBuilder(string oleDBType) : base(oleDBType) {
		primaryKeyColumns = new(oleDBType.ToUpper());
	}
	/// <summary>
	/// TableName is inserted as set, without quoting, so it should be assigned before this call.
	/// </summary>
	public override string Statement() {
		AndBuilder and = new();
		foreach (SQLColumn column in primaryKeyColumns) {
			and.AppendWhere(column.ColumnName, column.DataType, column.Value, "EQ");
		}
		string sql = string.Format("DELETE FROM {0} WHERE {1}", tableName, and.SQL(oleDBType));
		SQLProfiling.ProfileStatement("DELETE", tableName, sql);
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
	public SQLColumns PrimaryKeyColumns {
		get {
			return primaryKeyColumns;
		}
	}
}
