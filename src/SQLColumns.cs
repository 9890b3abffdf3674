/*
 * Column list that stamps its own provider type onto each added column that has none, so every
 * value renders for the same provider.
 */
using System.Collections.Generic;

namespace Silver.BusinessEntities;
public class SQLColumns : List<SQLColumn> {
	private string oleDBType;
	public SQLColumns(string oleDBType) {
		this.oleDBType = oleDBType;
	}
	public void Add(string columnName, object value) {
		Add(new(columnName, value));
	}
	public void Add(string columnName, object value, string dataType) {
		Add(new(columnName, value, dataType));
	}
	/// <summary>
	/// Null columns are ignored, and a column that already carries a type keeps it.
	/// </summary>
	public new void Add(SQLColumn sqlColumn) {
		if (sqlColumn != null) {
			if (sqlColumn.OleDBType.Length == 0 && oleDBType.Length > 0) {
				sqlColumn.OleDBType = oleDBType;
			}
			base.Add(sqlColumn);
		}
	}
}
