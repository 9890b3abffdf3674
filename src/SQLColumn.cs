/*
 * Pairs a column name with a value so builders can render it as a name = literal assignment.
 */
namespace Silver.BusinessEntities;
public class SQLColumn : SQLValue {
	private string columnName;
	public SQLColumn(string columnName, object value) : base(value) {
		this.columnName = columnName;
	}
	public SQLColumn(string columnName, object value, string dataType) : base(value, dataType) {
		this.columnName = columnName;
	}
	public string ColumnName {
		get {
			return columnName;
		}
	}
	/// <summary>
	/// Used for UPDATE SET lists; the column name is written unquoted.
	/// </summary>
	public string AssignValue {
		get {
			return columnName + " = " + ValueToSqlValue;
		}
	}
}
