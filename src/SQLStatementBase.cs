/*
 * Shared base that upper-cases the provider type once and builds a name qualifier for it, so
 * comparisons with the OLEDBTYPES constants match whatever case was passed in.
 */
using System;
using Silver.Core;

namespace Silver.BusinessEntities;
public class SQLStatementBase {
	protected string oleDBType;
	protected SQLNameQualifierEx sqlNameQualifier = null;
	public SQLStatementBase(string oleDBType) {
		this.oleDBType = oleDBType.ToUpper();
		sqlNameQualifier = new(oleDBType.ToUpper());
	}
	public string OleDBType {
		get { return oleDBType; }
	}
	public SQLNameQualifierEx SQLNameQualifier {
		get { return sqlNameQualifier; }
	}
}
