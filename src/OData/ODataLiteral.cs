using System;
using System.Globalization;

namespace Silver.BusinessEntities.OData
{
  /// <summary>
  /// Renders CLR values as OData literal text for filter expressions.
  /// </summary>
  public class ODataLiteral
  {
    /// <summary>
    /// Returns the value in an OData supported predicate datatype with leading and ending single quotes
    /// </summary>
    public static string Literal(Object value)
    {
      if (value == null)
        return LiteralNull();

      // Dispatch is by full type name; types not listed fall through to ToString with the invariant
      // culture.
      switch (value.GetType().FullName)
      {
        case "System.Guid":
          return LiteralGuid((Guid)value);
        case "System.Boolean":
          return LiteralBoolean((Boolean)value);
        case "System.String":
          return LiteralString((String)value);
        case "System.Double":
        case "System.Single":
          // Each is written in its own precision.
          return LiteralFloat(value);
        case "System.DateTime":
          // The datetime literal always carries the time, e.g. datetime'2020-01-05T00:00:00'.
          return LiteralDateTime((DateTime)value);
        case "System.Int32":
          return LiteralInt((Int32)value);
      }
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static string LiteralStringValue(string value)
    {
      // any single quote characters in the value must be doubled
      return (value.Replace("'", "''"));
    }

    public static string LiteralString(string value)
    {
      // Quotes are doubled inside the literal, e.g. O'Brien becomes 'O''Brien'.
      return ("'" + value.Replace("'", "''") + "'");
    }

    public static string LiteralDate(DateTime value)
    {
      return ("datetime'" + value.Date.ToString("yyyy-MM-dd") + "'");
    }

    public static string LiteralDateTime(DateTime value)
    {
      // The "s" format is sortable ISO 8601 without offset, e.g. 2020-01-05T13:45:00.
      return ("datetime'" + value.ToString("s") + "'");
    }

    public static string LiteralGuid(Guid value)
    {
      return LiteralGuid(value.ToString());
    }

    public static string LiteralGuid(string value)
    {
      // Lower-cased and trimmed so the same guid always renders identically.
      return ("guid'" + value.ToLower().Trim() + "'");
    }

    public static string LiteralInt(Int32 value)
    {
      return value.ToString("G", CultureInfo.InvariantCulture);
    }

    public static string LiteralInt(Object value)
    {
      return value.ToString();
    }

    public static string LiteralDecimal(Single value)
    {
      return value.ToString("g", CultureInfo.InvariantCulture);
    }

    public static string LiteralFloat(Single value)
    {
      return value.ToString("g", CultureInfo.InvariantCulture);
    }

    public static string LiteralFloat(Object value)
    {
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static string LiteralBoolean(Boolean value)
    {
      if (value.ToString().ToUpper() == "TRUE")
        return "true";
      else
        return "false";
    }

    public static string LiteralNull()
    {
      return "null";
    }
  }
}
