using Silver.Core;

namespace Silver.BusinessEntities;
/// <summary>
/// Provide common properties for vendor specific SQLStatementiaBuilders
/// </summary>
public abstract class SQLStatementBuilder : SQLStatementBase {
	private Errors errors = [];
	public SQLStatementBuilder(string oleDBType) : base(oleDBType) {
	}
	/// <summary>
	/// The base returns an empty statement; subclasses build the real one.
	/// </summary>
	public virtual string Statement() {
		return "";
	}
	public Errors Errors {
		get {
			return errors;
		}
	}
}
