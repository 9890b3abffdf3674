/*
 * Turns .NET values into SQL literal text that is embedded directly in statements. SQLLiteralEx
 * fixes a database type at construction and varies how strings, GUIDs, floats and booleans are
 * written by it; LiteralValue dispatches on the runtime type to the typed methods. SQLLiteral is a
 * static form that always writes SQL Server style strings and floats, and takes the database type
 * only for booleans. Strings are escaped by doubling single quotes.
 */
using System;
using System.Data.OleDb;

namespace Silver.BusinessEntities
{
	public class SQLLiteralEx
	{
		private string oleDBType;

		// ctor's
		public SQLLiteralEx(string oleDBType)
		{
			this.oleDBType = oleDBType;
		}

		// public methods
		public string LiteralNUllValue()
		{
			return "NULL";
		}
		public string LiteralStringValue(string value)
		{
			// Escapes without adding the surrounding quotes: "O'Neil" becomes "O''Neil".
			return value.Replace("'", "''");
		}
		public string LiteralString(string value)
		{
			if (this.oleDBType == OLEDBTYPES.MSSQLSERVER)
			{
				// The N prefix makes SQL Server read the literal as Unicode: "O'Neil" becomes
				// N'O''Neil'.
				return "N'" + value.Replace("'", "''") + "'";
			}
			return "'" + value.Replace("'", "''") + "'";
		}
		public string LiteralDate(DateTime value)
		{
			return "'" + value.ToString("yyyy-MM-dd") + "'";
		}
		public string LiteralDateTime(DateTime value)
		{
			// The "s" format is yyyy-MM-ddTHH:mm:ss with no fraction or offset, so sub-second
			// parts are dropped.
			return "'" + value.ToString("s") + "'";
		}
		public string LiteralGuid(Guid value)
		{
			return this.LiteralGuid(value.ToString());
		}        
		public string LiteralGuid(string value)
		{
			// SQLBASE gets GUID text upper-cased; every other type keeps its case, trimmed only.
			if (this.oleDBType == OLEDBTYPES.SQLBASE) return "'" + value.Trim().ToUpper() + "'";
		else return "'" + value.Trim() + "'";
		}
		public string LiteralInt(int value)
		{
			// Invariant culture keeps the digits free of culture-specific signs or separators.
			return value.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
		}
		public string LiteralInt(object value)
		{
			// This uses the object's own ToString with no culture given, unlike the int overload.
			return value.ToString(); 
		}
		public string LiteralDecimal(float value)
		{
			return value.ToString("g", System.Globalization.CultureInfo.InvariantCulture);
		}
		public string LiteralFloat(IFormattable value)
		{
			// SQL Azure (SQL 2016) fix (revert to old SQL 2008 format)
			if (this.oleDBType == OLEDBTYPES.MSSQLSERVER)
			{
				return string.Format("CAST({0} as float)", value.ToString("g", System.Globalization.CultureInfo.InvariantCulture));
			}
			return string.Format(value.ToString("g", System.Globalization.CultureInfo.InvariantCulture));
		}
		public string LiteralFloat(object value)
		{
			return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
		public string LiteralBoolean(bool value)
		{
			// current programme MSACCESS resort of this functionality ...
			if (this.oleDBType == OLEDBTYPES.MSACCESS)
			{
				// Access stores true as -1 and false as 0.
				return (value) ? "-1" : "0";
			}
			return (value) ? "1" : "0";
		}
		public string LiteralValue(object value)
		{
			if (value == null) return LiteralNUllValue();

			// The switch matches the exact runtime type name, so types not listed, such as Int16
			// or Byte, reach the default.
			switch (value.GetType().FullName)
			{
				case "System.Guid":
					return this.LiteralGuid((System.Guid)value);

				case "System.Boolean":
					return this.LiteralBoolean((bool)value);

				case "System.Single":
				case "System.Double":
					// Each is written in its own precision.
					return this.LiteralFloat((IFormattable)value);

				case "System.DateTime":
					var date = (System.DateTime)value;
					// A DateTime whose time part is zero is written as a date only; any other
					// value keeps its time of day.
					if (date == date.Date) return this.LiteralDate(date.Date);

					else return this.LiteralDateTime(date);
				case "System.Int32":
					return this.LiteralInt((int)value);

				case "System.String":
					return this.LiteralString((string)value);

				case "System.Int64":
				case "System.Decimal":
					// Int64 and Decimal are written with invariant culture, so a decimal point is
					// always '.'.
					return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);

				default:
					// Types not listed yield an empty string, which leaves a gap in the SQL.
					return "";

			}
		}
	}

	public class SQLLiteral
	{
		static public string LiteralNUllValue()
		{
			return "NULL";
		}
		static public string LiteralStringValue(string value)
		{
			return value.Replace("'", "''");
		}
		static public string LiteralString(string value)
		{
			// Always N-prefixed, whatever the database.
			return "N'" + value.Replace("'", "''") + "'";
		}
		static public string LiteralDate(DateTime value) 
		{
			return "'" + value.ToString("yyyy-MM-dd") + "'";
		}
		static public string LiteralDateTime(DateTime value)
		{
			return "'" + value.ToString("s") + "'";
		}
		static public string LiteralGuid(string value)
		{ 
			 // Unlike the instance version, GUID text is never upper-cased.
			 return "'" + value.Trim() + "'"; 
		}
		static public string LiteralInt(int value)
		{ 
			 return value.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
		}
		static public string LiteralInt(object value)
		{ 
			 return value.ToString(); 
		}
		static public string LiteralDecimal(float value)
		{
			 return value.ToString("g", System.Globalization.CultureInfo.InvariantCulture);
		}
		static public string LiteralFloat(float value)
		{
			// The float is always wrapped in CAST(... as float).
			return string.Format("CAST({0} as float)", value.ToString("g", System.Globalization.CultureInfo.InvariantCulture));
		}
		static public string LiteralFloat(object value)
		{
			 return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
		static public string LiteralBoolean(bool value, string oleDBType)
		{
			// The type is compared against the literal "MSACCESS" case-insensitively; a null type
			// throws.
			switch (oleDBType.ToUpper())
			{
				case "MSACCESS":
					// bool.ToString gives "True" or "False", so lower-casing makes the "true" test
					// match.
					if (value.ToString().ToLower() == "true")
						return "-1";
					return "0";
				default:
					if (value.ToString().ToLower() == "true")
						return "1";
					break;
			}
			return "0";
		}
	}
}
