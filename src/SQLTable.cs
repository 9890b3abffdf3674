/*
 * Renders a table reference as the qualified name followed by an optional AS alias and an optional
 * WITH(hints) suffix.
 */
namespace Silver.BusinessEntities;
public class SQLTable {
	private string databaseName = "";
	private string schemaName = "";
	private string tableName = "";
	private string tableAlias = "";
	private string tableHints = "";
	public SQLTable(string databaseName, string schemaName, string tableName, string tableHints) {
		this .databaseName = databaseName;
		this .schemaName = schemaName;
		this .tableName = tableName;
		this .tableHints = tableHints;
	}
	public string QualifiedName() {
		return SQLNameQualifier.QualifyTableName(databaseName, schemaName, tableName);
	}
	/// <summary>
	/// For example, hints NOLOCK append WITH(NOLOCK) after the qualified name, and an empty alias
	/// or empty hints add nothing.
	/// </summary>
	public string SQL() {
		string sql = QualifiedName();
		if (tableAlias.Length > 0) {
			sql = sql + " AS " + tableAlias;
		}
		if (tableHints.Length > 0) {
			sql = sql + " WITH(" + tableHints + ")";
		}
		return sql;
	}
}
