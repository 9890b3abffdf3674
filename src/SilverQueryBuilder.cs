using System;
using System.Collections.Generic;
using System.Linq;
using Silver.Models.EditModel.Lookup;

namespace Silver.BusinessEntities {
	/// <summary>
	/// Builds SELECT statements for the supported OLE DB providers.
	/// </summary>
	public class SilverQueryBuilder : SQLStatementBase {
		private List<string> appendSelects;
		private List<string> appendFroms;
		private List<object> appendFunctionTableParameters;
		private JoinTables joinTables;
		private AppendOrderBys appendOrderBys;
		private string sqlPredicateComment = "";
		private FunctionTableQueryTypes functionTableQueryType = FunctionTableQueryTypes.List;
		private readonly List<string> appendGroupBys = [];
		private AndBuilder whereExpression = new AndBuilder();
		/// <summary>
		/// Zero leaves out TOP; a positive value adds TOP n right after SELECT or DISTINCT.
		/// </summary>
		private int top = 0;
		/// <summary>
		/// Return "count" query instead of normal query.
		/// </summary>
		private bool count = false;
		/// <summary>
		/// Return a query with that only retrieves distinct columns.
		/// </summary>
		private bool distinct = false;
		/// <summary>
		/// Database specific query hint.
		/// </summary>
		private bool nolock = true;
		private int offset = 0;
		private int pageNumber = 0;
		private int pageSize = 0;
		public SilverQueryBuilder(string oleDBType) : base(oleDBType) {
		}
		public SilverQueryBuilder(string oleDBType, bool count) : base(oleDBType) {
			this.count = count;
		}
		/// <summary>
		/// Join another table.
		/// </summary>
		public void AppendJoin(string joinTableName, string joinTableAlias, AndBuilder joinPredicate) {
			AppendJoin(JoinType.Inner, joinTableName, joinTableAlias, joinPredicate);
		}
		public void AppendJoin(JoinType joinType, string joinTableName, string joinTableAlias, AndBuilder joinPredicate) {
			if (joinTables == null) {
				joinTables = [];
			}
			JoinTable joinTable = new();
			joinTable.JoinType = joinType;
			joinTable.JoinTableName = joinTableName;
			joinTable.JoinTableAlias = joinTableAlias;
			joinTable.JoinPredicate = joinPredicate;
			joinTables.Add(joinTable);
		}
		/// <summary>
		/// Append a select. No provider specific query syntax.
		/// </summary>
		public void AppendSelect(string append) {
			// Prevent addition of empty selects which could be a by-product of automatically
			// generated queries based on "column" properties.
			if (append != null && append.Length > 0) {
				if (appendSelects == null) {
					appendSelects = [];
				}
				// Prevent addition of duplicate selects which could be a by-product of
				// automatically generated queries based on "column" properties.
				if (!appendSelects.Contains(append)) {
					appendSelects.Add(append);
				}
			}
		}
		/// <summary>
		/// SQLBase gets the alias with a space and no AS keyword; an empty alias adds the
		/// expression alone.
		/// </summary>
		public void AppendSelect(string append, string alias) {
			if (append != null && append.Length > 0) {
				if (alias != null && alias.Length > 0) {
					if (oleDBType != OLEDBTYPES.SQLBASE) {
						AppendSelect(append + " AS " + alias);
					}
					else {
						AppendSelect(append + " " + alias);
					}
				}
				else {
					AppendSelect(append);
				}
			}
		}
		/// <summary>
		/// Append an aggregate select expression. The columnName parameter may use <c>*</c>
		/// with <see cref="LookupAggregateFunction.Count"/> to produce <c>COUNT(*)</c>.
		/// </summary>
		/// <param name="function">The aggregate function to apply.</param>
		/// <param name="columnName">The column to aggregate, or <c>*</c> for Count.</param>
		/// <param name="alias">The result column alias.</param>
		public void AppendAggregate(LookupAggregateFunction function, string columnName, string alias) {
			AppendAggregate(function, null, columnName, alias);
		}
		/// <summary>
		/// Append an aggregate select expression with optional table qualification.
		/// </summary>
		/// <param name="function">The aggregate function to apply.</param>
		/// <param name="tableName">The logical source table. May be supplied with or
		/// without surrounding database quotes.</param>
		/// <param name="columnName">The column to aggregate, or <c>*</c> for Count.</param>
		/// <param name="alias">The result column alias.</param>
		public void AppendAggregate(LookupAggregateFunction function, string tableName, string columnName, string alias) {
			// Count(*) is the only star form; other functions given * throw before anything is
			// appended.
			string name;

			switch (function) {
				case LookupAggregateFunction.Count:
					name = "COUNT";
					break;
				case LookupAggregateFunction.Sum:
					name = "SUM";
					break;
				case LookupAggregateFunction.Average:
					name = "AVG";
					break;
				case LookupAggregateFunction.Minimum:
					name = "MIN";
					break;
				case LookupAggregateFunction.Maximum:
					name = "MAX";
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(function), function,
						"Unsupported aggregate function.");
			}

			string target;
			if (columnName == "*") {
				if (function != LookupAggregateFunction.Count) {
					throw new ArgumentException("Only Count supports the * target.", nameof(columnName));
				}

				target = "*";
			}
			else {
				target = QuoteAggregateIdentifier(columnName, nameof(columnName));
				if (!string.IsNullOrEmpty(tableName)) {
					// The table part is quoted on its own, giving e.g. [Trades].[Qty] on SQL
					// Server.
					target = QuoteAggregateIdentifier(tableName, nameof(tableName)) + "." + target;
				}
			}

			string resultAlias = QuoteAggregateIdentifier(alias, nameof(alias));
			AppendSelect(name + "(" + target + ")", resultAlias);
		}
		/// <summary>
		/// Append a provider-specific qualified grouping expression and include it in
		/// both the select and grouping clauses.
		/// </summary>
		/// <param name="tableName">The logical source table. May be supplied with or
		/// without surrounding database quotes.</param>
		/// <param name="columnName">The grouping column name.</param>
		public void AppendGroupBy(string tableName, string columnName) {
			if (string.IsNullOrWhiteSpace(columnName) || columnName.Trim() == "*") {
				throw new ArgumentException("A grouping column is required.", nameof(columnName));
			}

			string identifier = QuoteAggregateIdentifier(columnName, nameof(columnName));
			if (!string.IsNullOrWhiteSpace(tableName)) {
				identifier = QuoteAggregateIdentifier(tableName, nameof(tableName)) + "." + identifier;
			}

			// The case-insensitive check stops a column grouped twice from being selected twice.
			if (!appendGroupBys.Contains(identifier, StringComparer.OrdinalIgnoreCase)) {
				appendGroupBys.Add(identifier);
				AppendSelect(identifier);
			}
		}
		/// <summary>
		/// Append ordering for an aggregate expression alias using the provider's
		/// identifier quoting rules.
		/// </summary>
		/// <param name="alias">The aggregate expression alias.</param>
		/// <param name="descending">True for descending order; otherwise ascending.</param>
		public void AppendAggregateOrderBy(string alias, bool descending) {
			AppendOrderBy(QuoteAggregateIdentifier(alias, nameof(alias)), descending ? "DESC" : "ASC");
		}
		/// <summary>
		/// Quote one aggregate expression identifier according to the active provider's
		/// execution-safe identifier syntax.
		/// </summary>
		/// <param name="name">The identifier to quote.</param>
		/// <param name="parameterName">The argument name reported on validation failures.</param>
		/// <returns>The provider-qualified identifier.</returns>
		private string QuoteAggregateIdentifier(string name, string parameterName) {
			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentException("An aggregate identifier is required.", parameterName);
			}

			if (oleDBType == OLEDBTYPES.MSSQLSERVER) {
				return "[" + name.Replace("]", "]]") + "]";
			}

			if (oleDBType == OLEDBTYPES.MSACCESS && !name.Contains(']')) {
				return "[" + name + "]";
			}

			// SQLBase identifiers must be ordinary identifier-safe text. A quoting or
			// aliasing failure is reported rather than producing an invalid SELECT list.
			if (oleDBType == OLEDBTYPES.SQLBASE
				&& (char.IsLetter(name[0]) || name[0] == '_')
				&& name.All(character => char.IsLetterOrDigit(character) || character == '_')) {
				return name;
			}

			throw new ArgumentException(
				"Unsupported aggregate identifier for this database provider.", parameterName);
		}
		public void AppendFrom(string append) {
			if (appendFroms == null) {
				appendFroms = [];
			}
			appendFroms.Add(append);
		}
		public void AppendFrom(string append, string alias) {
			if (oleDBType != OLEDBTYPES.SQLBASE) {
				AppendFrom(append + " AS " + alias);
			}
			else {
				AppendFrom(append + " " + alias);
			}
		}
		/// <summary>
		/// Values are read back in ConstructQuery as BusinessEntityProperty or BaseEntityProperty,
		/// so other types fail there with a cast error.
		/// </summary>
		public void AppendFunctionTableParameter(object parameterValue) {
			if (appendFunctionTableParameters == null) {
				appendFunctionTableParameters = [];
			}
			appendFunctionTableParameters.Add(parameterValue);
		}
		public void AppendWhere(WherePredicate wherePredicate) {
			whereExpression.AppendWhere(wherePredicate);
		}
		public void AppendWhere(ParameterPredicate parameterPredicate) {
			whereExpression.AppendWhere(parameterPredicate);
		}
		public void AppendWhere(BuilderBase expression) {
			whereExpression.AppendWhere(new WherePredicate(expression));
		}
		public void AppendWhere(string columnName, string unaryOperator) {
			whereExpression.AppendWhere(columnName, unaryOperator);
		}
		/// <summary>
		/// Append the where "column op value" (i.e. foo = ?).
		/// </summary>
		/// <param name="columnName">Name of the column</param>
		/// <param name="dataType">Name of data type EG guid, string, boolean, datetime, etc.</param>
		/// <param name="columnValue">Value of column</param>
		/// <param name="_operator">Supported operators EG EQ, LIKE, ISNULL, etc.</param>
		public void AppendWhere(string columnName, string dataType, object columnValue, string _operator) {
			whereExpression.AppendWhere(columnName, dataType, columnValue, _operator);
		}
		public void AppendWhere(string columnName, string dataType, string[] inValues, string inOperator) {
			whereExpression.AppendWhere(columnName, dataType, inValues, inOperator);
		}
		public void AppendWhere(SQLColumn column) {
			if (column.Value == null || column.Value == System.DBNull.Value) {
				AppendWhere(column, "ISNULL");
			}
			else {
				AppendWhere(column, "EQ");
			}
		}
		public void AppendWhere(SQLColumn column, string _operator) {
			whereExpression.AppendWhere(column.ColumnName, column.DataType, column.Value, _operator);
		}
		/// <summary>
		/// Append the where "column &gt;= value and column &lt;= value" syntax (i.e. foo &gt;= ? and foo &lt;= ?).
		/// Or append the where "column op value" (i.e. foo > ?).
		/// </summary>
		/// <param name="columnName">Name of the column</param>
		/// <param name="dataType">Name of data type EG guid, string, boolean, datetime, etc.</param>
		/// <param name="columnValue">Starting column valu</param>
		/// <param name="columnRangeEndValue">Ending column value, NULL for single value.</param>
		/// <param name="_operator">EQ or BTWN</param>
		public void AppendWhere(string columnName, string dataType, object columnValue, object columnRangeEndValue, string _operator) {
			whereExpression.AppendWhere(columnName, dataType, columnValue, columnRangeEndValue, _operator);
		}
		public void AppendOrderBy(string append, string direction) {
			if (appendOrderBys == null) {
				appendOrderBys = new AppendOrderBys();
			}
			AppendOrderBy appendOrderBy = new();
			appendOrderBy.Expression = append;
			appendOrderBy.Direction = direction;
			appendOrderBys.Add(appendOrderBy);
		}
		/// <summary>
		/// Return generated "count" SQL statement.
		/// </summary>
		public string CountQuery {
			get {
				return (ConstructQuery(true));
			}
		}
		/// <summary>
		/// Return generated SQL statement subject to whether the query is for counting or for returning a result set.
		/// </summary>
		public string SQL {
			get {
				return (ConstructQuery(count));
			}
		}
		public string OleDBType {
			get {
				return (oleDBType);
			}
		}
		public FunctionTableQueryTypes FunctionTableQueryType {
			get {
				return functionTableQueryType;
			}
			set {
				functionTableQueryType = value;
			}
		}
		/// <summary>
		/// If this property is set, then it gets embedded in the SQL predicate in the form
		/// SELECT /comment/ ... For SQL server, this is very useful for debugging queries.
		/// In the profiler, you will see exactly what lines in what files contributed to
		/// the overall SQL statement. ("line 23, method Customer.Load" or "line 97, method CustomerPage.Index")
		/// </summary>
		public string SqlPredicateComment {
			get {
				return sqlPredicateComment;
			}
			set {
				sqlPredicateComment = value;
			}
		}
		public int Top {
			get {
				return top;
			}
			set {
				top = value;
			}
		}
		public bool Distinct {
			get {
				return distinct;
			}
			set {
				distinct = value;
			}
		}
		public bool NoLock {
			get {
				return nolock;
			}
			set {
				nolock = value;
			}
		}
		public int Offset {
			get {
				return offset;
			}
			set {
				offset = value;
			}
		}
		public int PageNumber {
			get {
				return pageNumber;
			}
			set {
				pageNumber = value;
			}
		}
		public int PageSize {
			get {
				return pageSize;
			}
			set {
				pageSize = value;
			}
		}
		public string TableHints {
			get {
				if (nolock == true) {
					if (oleDBType == OLEDBTYPES.MSSQLSERVER) {
						return " WITH(NOLOCK)";
					}
				}
				return "";
			}
		}
		/// <summary>
		/// Clauses are built in pieces, then put together in SELECT, DISTINCT, TOP, comment,
		/// columns, FROM, joins, WHERE, GROUP BY, ORDER BY, paging order.
		/// </summary>
		public string ConstructQuery(bool count) {
			string sql = "";
			string sqlSelect = "";
			if (count) {
				// A count query drops the select list, GROUP BY, ORDER BY and paging, but keeps
				// joins and WHERE.
				sqlSelect += " COUNT(*) ";
			}
			else {
				if (appendSelects != null) {
					foreach (string select in appendSelects) {
						if (sqlSelect.Length > 0) {
							sqlSelect = sqlSelect + ", " + select;
						}
						else {
							sqlSelect += select;
						}
					}
				}
			}
			string sqlFroms = "";
			if (appendFroms != null) {
				foreach (string from in appendFroms) {
					if (sqlFroms.Length > 0) {
						sqlFroms += ", ";
					}
					sqlFroms = sqlFroms + from.Trim() + (appendFunctionTableParameters == null ? TableHints : "");
				}
			}
			// Create the inner join string.
			string sqlInnerJoins = "";
			if (joinTables != null) {
				foreach (JoinTable joinTable in joinTables) {
					switch (joinTable.JoinType) {
						case JoinType.Inner:
							sqlInnerJoins += " INNER JOIN ";
							break;
						case JoinType.LeftOuter:
							sqlInnerJoins += " LEFT JOIN ";
							break;
						default:
							sqlInnerJoins += " INNER JOIN ";
							break;
					}
					sqlInnerJoins += joinTable.JoinTableName;
					// A null alias throws here, so callers must pass an empty string for no alias.
					if (joinTable.JoinTableAlias.Length > 0) {
						if (oleDBType != OLEDBTYPES.SQLBASE) {
							sqlInnerJoins = sqlInnerJoins + " AS " + joinTable.JoinTableAlias;
						}
						else {
							sqlInnerJoins = sqlInnerJoins + " " + joinTable.JoinTableAlias;
						}
					}
					sqlInnerJoins = sqlInnerJoins + TableHints + " ON " + joinTable.JoinPredicate.SQL(oleDBType);
				}
			}
			string sqlWhere = "";
			sqlWhere = whereExpression.SQL(oleDBType);
			string sqlOrderBy = "";
			if (!count) {
				if (appendOrderBys != null) {
					foreach (AppendOrderBy appendOrderBy in appendOrderBys) {
						if (sqlOrderBy.Length > 0) {
							sqlOrderBy += ", ";
						}
						sqlOrderBy = sqlOrderBy + appendOrderBy.Expression + " "
						+ appendOrderBy.Direction;
					}
				}
				else if (offset > 0 || pageSize > 0) {
					// OFFSET/FETCH needs an ORDER BY, so a constant ordering is added when paging
					// is asked for without one.
					sqlOrderBy += "(SELECT NULL)";
				}
			}
			string sqlLimit = "";
			if (pageNumber > 0 && pageSize > 0) {
				// PageNumber counts from 1: page 3 of size 20 gives OFFSET 40 ROWS FETCH NEXT 20
				// ROWS ONLY. The Offset value is ignored then.
				sqlLimit =
					$" OFFSET {(pageNumber - 1) * pageSize} ROWS FETCH NEXT {PageSize} ROWS ONLY";
			}
			else if (pageSize > 0) {
				sqlLimit = $" OFFSET {offset} ROWS FETCH NEXT {PageSize} ROWS ONLY";
			}
			else if (offset > 0) {
				sqlLimit = $" OFFSET {offset} ROWS";
			}
			// Any parameters passed to function table? SQL Server must have
			// its column names specified.
			if (appendFunctionTableParameters != null) {
				if (functionTableQueryType == FunctionTableQueryTypes.List) {
					if (appendFunctionTableParameters.Count > 0) {
						sqlFroms += "(NULL";
						foreach (BusinessEntityProperty businessEntityTemplateProperty in appendFunctionTableParameters) {
							sqlFroms = sqlFroms + ", '" + businessEntityTemplateProperty.Value?.ToString().Replace("'", "''") + "'";
						}
						sqlFroms += ")";
					}
				}
				else {
					if (appendFunctionTableParameters.Count > 0) {
						sqlFroms += "(";
						foreach (BaseEntityProperty businessEntityTemplateProperty in appendFunctionTableParameters) {
							// Only non-key values get a leading comma, so the key property must
							// come first or the argument list starts with a comma.
							if (businessEntityTemplateProperty.Mapping.PrimaryKey) {
								sqlFroms = sqlFroms + "'" + businessEntityTemplateProperty.ValueToString?.Replace("'", "''") + "'";
							}
							else {
								sqlFroms = sqlFroms + ",'" + businessEntityTemplateProperty.Value?.ToString().Replace("'", "''") + "'";
							}
						}
						sqlFroms += ")";
					}
				}
				// The table hint follows the function table's argument list.
				sqlFroms += TableHints;
			}
			string sqlPredicateComment = "";
			if (oleDBType == OLEDBTYPES.MSSQLSERVER || oleDBType == OLEDBTYPES.MSACCESS) {
				if (this.sqlPredicateComment.Length > 0) {
					sqlPredicateComment = " /*" + this.sqlPredicateComment + "*/ ";
				}
			}
			sql = "SELECT";
			if (Distinct) {
				sql += " DISTINCT";
			}
			if (top > 0) {
				sql = sql + " TOP " + top;
			}
			sql = sql + " " + sqlPredicateComment + sqlSelect;
			if (sqlFroms.Length > 0) {
				sql = sql + " FROM " + sqlFroms;
			}
			if (sqlInnerJoins.Length > 0) {
				sql = sql + " " + sqlInnerJoins;
			}
			// WHERE is left out whenever function-table parameters exist, even when predicates
			// were added.
			if (appendFunctionTableParameters == null) {
				if (sqlWhere.Length > 0) {
					sql = sql + " WHERE " + sqlWhere;
				}
			}
			if (!count && appendGroupBys.Count > 0) {
				sql = sql + " GROUP BY " + string.Join(", ", appendGroupBys);
			}
			if (sqlOrderBy.Length > 0) {
				sql = sql + " ORDER BY " + sqlOrderBy;
			}
			if (sqlLimit.Length > 0 && !count) {
				sql += sqlLimit;
			}
			// Every generated SELECT is sent to profiling, with the FROM text as its target.
			SQLProfiling.ProfileStatement("SELECT", sqlFroms, sql);
			return (sql);
		}
	}
}
