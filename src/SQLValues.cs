/*
 * Plain list of SQLValue items with no extra behavior.
 */
using System.Collections.Generic;

namespace Silver.BusinessEntities;
public class SQLValues : List<SQLValue> { 
	public SQLValues() { }
}
