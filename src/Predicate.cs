/*
 * Builds SQL condition fragments for WHERE and JOIN clauses, with the text varied by the database
 * type string passed to SQL. JoinPredicate compares two columns, ParameterPredicate compares a
 * column with a positional "?" marker, and NeverPredicate yields a condition that is never true.
 * The OLEDBTYPES constants pick the dialect: SQLBASE wraps both sides in @UPPER, and MSSQLSERVER
 * may add COLLATE. Column names are inserted verbatim, with no quoting or escaping.
 */
using System;
using System.Xml.Serialization;
using Silver.Configuration;
using Silver.Security;

namespace Silver.BusinessEntities
{
	public abstract class PredicateBase
	{
		/// <summary>
		/// The base yields an empty string, so a subclass that does not override this adds no text
		/// to a query.
		/// </summary>
		public virtual string SQL(string oleDBType)
		{
			return "";
		}
	}

	public class JoinPredicate : PredicateBase
	{
        public string ColumnName = "";
		public string ColumnNameRHS = "";
		public string Collation = "";
		// ctor's
		public JoinPredicate(string columnName, string columnNameRHS)
		{
			this.ColumnName = columnName;
			this.ColumnNameRHS = columnNameRHS;
		}
		public JoinPredicate(string columnName, string columnNameRHS, string collation)
		{
			this.ColumnName = columnName;
			this.ColumnNameRHS = columnNameRHS;
			this.Collation = collation;
		}
		// querying
		public override string SQL(string oleDBType)
		{
			// The SQLBASE branch upper-cases both sides, so the match ignores case, and Collation
			// is ignored here; ("A.ID", "B.ID") gives "@UPPER(A.ID) = @UPPER(B.ID)".
			if (oleDBType == OLEDBTYPES.SQLBASE)
            {
                return string.Format("@UPPER({0}) {1} @UPPER({2})", this.ColumnName, "=", this.ColumnNameRHS);
            }
			else if (oleDBType == OLEDBTYPES.MSSQLSERVER && this.Collation.Length > 0)
			{
				// Sources that differ in collation are joined under the given one.
				return string.Format("{0} {1} {2} COLLATE {3}", this.ColumnName, "=", this.ColumnNameRHS, this.Collation);
			}
			else
			{
				// Other database types, and SQL Server with an empty Collation, give the plain
				// form "A.ID = B.ID".
				return string.Format("{0} {1} {2}", this.ColumnName, "=", this.ColumnNameRHS);
			}
		}
	}

	public class ParameterPredicate : PredicateBase
	{
		public string ColumnName = "";
		public string ParameterName = "";
		public string Operator = "";
		// ctor's
		public ParameterPredicate(string columnName, string parameterName)
		{
			this.ColumnName = columnName;
			this.ParameterName = parameterName;
			this.Operator = "EQ"; // default "EQ"
		}
		public ParameterPredicate(string columnName, string parameterName, string _operator)
		{
			this.ColumnName = columnName;
			this.ParameterName = parameterName;
			this.Operator = _operator;
		}
		// querying
		public override string SQL(string oleDBType)
		{
			// "?" is an OLE DB positional marker, so parameter values are bound by position in the
			// final statement, not by name.
			string parameterMarker = "?";
			if (oleDBType == OLEDBTYPES.SQLBASE)
			{
				return string.Format("@UPPER({0}) {1} @UPPER({2})", this.ColumnName, this.QueryOperator, parameterMarker);
			}
			else if (oleDBType == OLEDBTYPES.MSSQLSERVER)
			{
				// SQL Server and every other non-SQLBASE type produce the same text.
				return string.Format("{0} {1} {2}", this.ColumnName, this.QueryOperator, parameterMarker);
			}
			else
			{
				return string.Format("{0} {1} {2}", this.ColumnName, this.QueryOperator, parameterMarker);
			}
		}
		private string QueryOperator
		{
			get
			{
				// Codes are matched case-insensitively, so "ge" gives ">="; any unknown code falls
				// back to "=". A null Operator throws here.
				switch (this.Operator.ToUpper())
				{
					case "EQ":
						return "=";

					case "NE":
						return "<>";

					case "LE":
						return "<=";

					case "LT":
						return "<";

					case "GE":
						return ">=";

					case "GT":
						return ">";

					default:
						return "=";    // default operator is "="
				}
			}
		}
	}

	public class NeverPredicate : PredicateBase
	{
		public override string SQL(string oleDBType)
		{
			// This condition is always false, so a query filtered by it returns no rows.
			return "1=2";
		}
	}
}
