/*
 * Turns one filter condition into an OData $filter fragment, or hands off to a nested builder.
 * BuilderBase.AppendFilter creates these predicates and joins their fragments; BuilderBase renders
 * IN conditions itself, so Filter returns an empty string for them. Filter first handles the
 * special operators that need no value, then settles the data type, either given or inferred from
 * the value's runtime type. Next it maps plain comparison operators to OData keywords, and finally
 * formats the condition per data type. The typed branches throw System.Exception for operators
 * they do not support. The version field picks between the older syntax and the version-4 syntax
 * for guids and substring tests.
 */
using System;

namespace Silver.BusinessEntities.OData
{
  /// <summary>
  /// Represents a OData filter-predicate element
  /// </summary>
  public class FilterPredicate
  {
    /// <summary>
    /// When set, this predicate stands for a nested group of conditions, and Filter ignores every
    /// other field.
    /// </summary>
    public BuilderBase Expression = null;
    public string PropertyName;
    /// <summary>
    /// Compared in lower case; an empty string means the type is inferred from PropertyValue. It
    /// must not be null unless Expression is set, because Filter reads its Length.
    /// </summary>
    public string DataType;
    /// <summary>
    /// Matched case-insensitively; an empty string is treated as EQ. It must not be null unless
    /// Expression is set.
    /// </summary>
    public string Operator;
    /// <summary>
    /// Values below 4 select the older syntax. BuilderBase passes 4 for single-value filters, while
    /// the range and expression constructors leave it at 0.
    /// </summary>
    private readonly int version;
    /// <summary>
    /// Must be of the type its branch unboxes to, such as a DateTime for date and datetime or a
    /// Boolean for boolean; otherwise the cast throws InvalidCastException.
    /// </summary>
    public object PropertyValue;
    /// <summary>
    /// Read only by the BETWEEN and NOTBETWEEN branches.
    /// </summary>
    public object PropertyValueRangeEnd;

    /// <summary>
    /// Wraps a builder so that a group such as an or-list can sit as one condition inside another
    /// list.
    /// </summary>
    public FilterPredicate(BuilderBase expression)
    {
      this.Expression = expression;
    }

    public FilterPredicate(string propertyName, string dataType, object propertyValue, string _operator, int version)
    {
      this.PropertyName = propertyName;
      this.DataType = dataType;
      this.PropertyValue = propertyValue;
      this.Operator = _operator;
      this.version = version;
    }

    /// <summary>
    /// Range form for BETWEEN and NOTBETWEEN. It takes no version, so guid and CONTAINS conditions
    /// built this way use the older syntax.
    /// </summary>
    public FilterPredicate(string propertyName, string dataType, object propertyValue, object propertyRangeEndValue, string _operator)
    {
      this.PropertyName = propertyName;
      this.DataType = dataType;
      this.PropertyValue = propertyValue;
      this.PropertyValueRangeEnd = propertyRangeEndValue;
      this.Operator = _operator;
    }

    /// <summary>
    /// Generate a filter-predicate element
    /// </summary>
    public string Filter()
    {
      // The nested builder's Filter() adds parentheses when it holds more than one fragment. An
      // and-list of x plus an or-group of a and b therefore renders as "x and (a or b)", which
      // keeps precedence intact.
      if (Expression != null)
      {
        return Expression.Filter();
      }
      else
      {
        string dataType = "";
        string compOperator = "";
        string returnValue = "";
        string _operator = "";

        if (Operator.Length > 0)
        {
          compOperator = Operator.ToUpper();
          // NEVER yields a constant-false condition that needs no property or value. The query
          // stays valid while matching no rows.
          if (compOperator == "NEVER")
            return ("1 eq 2");
          // The null tests ignore the value and the data type altogether.
          if (compOperator == "ISNULL")
            return (PropertyName + " eq null");
          if (compOperator == "ISNOTNULL")
            return (PropertyName + " ne null");
          // IN predicates are rendered once by BuilderBase.GetInFilterResult.
          if (compOperator == "IN")
            return "";
        }
        else
          compOperator = "EQ";

        // An explicit type is the only way to reach the "time" branch, because inference never
        // produces it.
        if (DataType.Length > 0)
        {
          dataType = DataType.ToLower();
        }
        else
        {
          // determine the datatype from the propertyvalue
          switch (PropertyValue.GetType().FullName)
          {
            // Inference goes by the runtime type. Types not listed, such as Int64 or Decimal,
            // leave the type empty and fall to the untyped branch at the end. A null value with no
            // DataType throws NullReferenceException from GetType.
            case "System.Guid":
              dataType = "guid";
              break;
            case "System.Boolean":
              dataType = "boolean";
              break;
            case "System.String":
              dataType = "string";
              break;
            case "System.Double":
            case "System.Single":
              dataType = "float";
              break;
            case "System.DateTime":
              DateTime dateTime = (DateTime)PropertyValue;
              // A DateTime at exactly midnight counts as a date, anything later as a datetime.
              // This matters for ranges and the LT/GT/LE/GE operators, where date compares whole
              // days and datetime compares the full timestamp.
              if (dateTime == dateTime.Date)
                dataType = "date";
              else
                dataType = "datetime";
              break;
            case "System.Int32":
              dataType = "int";
              break;
          }
        }

        // Only plain comparisons are mapped to keywords here. Complex operators skip this step and
        // leave _operator empty, because their branches build their own expressions. Any other
        // operator, such as LIKE, throws at this point whatever the data type.
        if (!ComplexOperator(compOperator))
        {
          switch (compOperator)
          {
            case "EQ":
              _operator = "eq";
              break;
            case "NE":
              _operator = "ne";
              break;
            case "GT":
              _operator = "gt";
              break;
            case "LT":
              _operator = "lt";
              break;
            case "GE":
              _operator = "ge";
              break;
            case "LE":
              _operator = "le";
              break;
            default:
              throw new System.Exception(String.Format("SilverODataRequestBuilder.Filter(): Operator '{0}' is not supported", compOperator));
          }
        }
        switch (dataType)
        {
          case "guid":
            // Guids support only EQ and NE.
            if (compOperator == "EQ" || compOperator == "NE")
            {
              // Below version 4 the value is written as guid'…', lower-cased and trimmed. Version
              // 4 writes the bare value, because OData 4 guid literals are unquoted.
              if (this.version < 4)
              {
                returnValue = String.Format(@"{0} {1} {2}",
                                    PropertyName,
                                    _operator,
                                    ODataLiteral.LiteralGuid(PropertyValue.ToString())
                                    );
              }
              else
              {
                returnValue = String.Format(@"{0} {1} {2}",
                                    PropertyName,
                                    _operator,
                                    PropertyValue.ToString()
                                    );
              }
            }
            else if (compOperator == "IN") 
            {
              // IN filters are rendered by BuilderBase.GetInFilterResult
            }
            else
            {
              // The message shows the raw Operator and DataType, so DataType appears empty when it
              // was inferred.
              throw new System.Exception(String.Format("SilverODataRequestBuilder.Filter(): Operator '{0}' is not supported for datatype '{1}'", Operator, DataType));
            }
            break;
          case "string":
            switch (compOperator)
            {
              // The older form reverses the argument order: substringof('abc',Name) eq true.
              // Version 4 writes contains(Name,'abc').
              case "CONTAINS":
                if (this.version < 4)
                {
                  returnValue = String.Format(@"substringof({0},{1}) eq true",
                                      ODataLiteral.LiteralString(PropertyValue.ToString()),
                                      PropertyName);
                }
                else
                {
                  returnValue = String.Format(@"contains({0},{1})",
                                    PropertyName,
                                    ODataLiteral.LiteralString(PropertyValue.ToString()));
                }
                break;
              // Same shapes as CONTAINS, but compared to false.
              case "NOTCONTAINS":
                if (this.version < 4)
                {
                  returnValue = String.Format(@"substringof({0},{1}) eq false",
                                      ODataLiteral.LiteralString(PropertyValue.ToString()),
                                      PropertyName);
                }
                else
                {
                  returnValue = String.Format(@"contains({0},{1}) eq false",
                                    PropertyName,
                                    ODataLiteral.LiteralString(PropertyValue.ToString()));
                }
                break;
              // STARTSWITH and ENDSWITH have one form for every version.
              case "STARTSWITH":
                returnValue = String.Format(@"startswith({0},{1}) eq true",
                                    PropertyName,
                                    ODataLiteral.LiteralString(PropertyValue.ToString()));
                break;
              case "ENDSWITH":
                returnValue = String.Format(@"endswith({0},{1}) eq true",
                                    PropertyName,
                                    ODataLiteral.LiteralString(PropertyValue.ToString()));
                break;
              // Inclusive at both ends: from 'a' to 'm' gives (Name ge 'a' and Name le 'm').
              case "BETWEEN":
                returnValue = String.Format(@"({0} ge {1} and {0} le {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralString(PropertyValue.ToString()),
                                    ODataLiteral.LiteralString(PropertyValueRangeEnd.ToString()));
                break;
              // The complement uses strict lt and gt, so the two endpoints count as inside the
              // range and are excluded.
              case "NOTBETWEEN":
                returnValue = String.Format(@"({0} lt {1} or {0} gt {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralString(PropertyValue.ToString()),
                                    ODataLiteral.LiteralString(PropertyValueRangeEnd.ToString()));
                break;
              // Plain comparisons quote the value and double any single quotes, so O'Brien becomes
              // 'O''Brien'. ToString is applied first, so a non-string value is also written as a
              // quoted string.
              default:
                returnValue = String.Format(@"{0} {1} {2}",
                                    PropertyName,
                                    _operator,
                                    ODataLiteral.LiteralString(PropertyValue.ToString()));
                break;
            }
            break;
          case "boolean":
            // Booleans allow only EQ and NE, and PropertyValue must be a boxed Boolean.
            if (compOperator == "EQ" || compOperator == "NE")
            {
              returnValue = String.Format(@"{0} {1} {2}",
                                    PropertyName,
                                    _operator,
                                    ODataLiteral.LiteralBoolean((Boolean)PropertyValue)
                                    );
            }
            else
            {
              throw new System.Exception(String.Format("SilverODataRequestBuilder.Filter(): Operator '{0}' is not supported for datatype '{1}'", Operator, DataType));
            }
            break;
          case "date":
            switch (compOperator)
            {
              // Whole days, half-open: from day 5 to day 7 becomes ge day 5 and lt day 8, so all
              // of day 7 is included. Time parts of both values are dropped.
              case "BETWEEN":
                DateTime dateFromEq = ((DateTime)this.PropertyValue).Date;
                DateTime dateTillEq = ((DateTime)this.PropertyValueRangeEnd).Date.AddDays(1);
                returnValue = String.Format(@"({0} ge {1} and {0} lt {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralDate(dateFromEq),
                                    ODataLiteral.LiteralDate(dateTillEq));
                break;
              // The complement of BETWEEN: lt day 5 or ge day 8.
              case "NOTBETWEEN":
                DateTime date1 = ((DateTime)this.PropertyValue).Date;
                DateTime date2 = ((DateTime)this.PropertyValueRangeEnd).Date.AddDays(1);
                returnValue = String.Format(@"({0} lt {1} or {0} ge {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralDate(date1),
                                    ODataLiteral.LiteralDate(date2));
                break;
              // EQ matches the whole day of the value, whatever its time of day.
              case "EQ":
                DateTime eqDay = ((DateTime)this.PropertyValue).Date;
                DateTime eqNextDay = eqDay.AddDays(1);
                returnValue = String.Format(@"({0} ge {1} and {0} lt {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralDate(eqDay),
                                    ODataLiteral.LiteralDate(eqNextDay));
                break;
              // NE matches everything before that day or from the next day on.
              case "NE":
                DateTime neDay = ((DateTime)this.PropertyValue).Date;
                DateTime neNextDay = neDay.AddDays(1);
                returnValue = String.Format(@"({0} lt {1} or {0} ge {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralDate(neDay),
                                    ODataLiteral.LiteralDate(neNextDay));
                break;
              // LiteralDate cuts the value to midnight of its day, so these operators compare
              // against the start of that day.
              case "LT":
              case "GT":
              case "LE":
              case "GE":
                returnValue = String.Format(@"{0} {1} {2}",
                                    PropertyName,
                                    _operator,
                                    ODataLiteral.LiteralDate((DateTime)this.PropertyValue)
                                    );
                break;
              default:
                throw new System.Exception(String.Format("SilverODataRequestBuilder.Filter(): Operator '{0}' is not supported for datatype '{1}'", Operator, DataType));
            }
            break;
          case "time":
          case "datetime":
            switch (compOperator)
            {
              // Both timestamps are kept and both ends are inclusive. An end at exactly midnight
              // is widened to the next midnight, so a date-only end still covers its whole day:
              // 00:00 on day 7 becomes 00:00 on day 8.
              case "BETWEEN":
                DateTime timeFromEq = (DateTime)this.PropertyValue;
                DateTime timeTillEq = (DateTime)this.PropertyValueRangeEnd;
                if (timeTillEq == timeTillEq.Date)
                  timeTillEq = timeTillEq.Date.AddDays(1);

                returnValue = String.Format(@"({0} ge {1} and {0} le {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralDateTime(timeFromEq),
                                    ODataLiteral.LiteralDateTime(timeTillEq));
                break;
              case "NOTBETWEEN":
                // The complement of BETWEEN: an end at midnight is widened to the next midnight.
                DateTime time1 = (DateTime)this.PropertyValue;
                DateTime time2 = (DateTime)this.PropertyValueRangeEnd;
                if (time2 == time2.Date)
                  time2 = time2.Date.AddDays(1);
                // Strict lt and gt exclude the two endpoints, which belong to the range.
                returnValue = String.Format(@"({0} lt {1} or {0} gt {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralDateTime(time1),
                                    ODataLiteral.LiteralDateTime(time2));
                break;
              // EQ and NE ignore the time and compare whole days with date literals, as the date
              // branch does. A value at 14:30 on day 5 matches anything on day 5.
              case "EQ":
                DateTime eqDay = ((DateTime)this.PropertyValue).Date;
                DateTime eqNextDay = eqDay.AddDays(1);
                returnValue = String.Format(@"({0} ge {1} and {0} lt {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralDate(eqDay),
                                    ODataLiteral.LiteralDate(eqNextDay));
                break;
              case "NE":
                DateTime neDay = ((DateTime)this.PropertyValue).Date;
                DateTime neNextDay = neDay.AddDays(1);
                returnValue = String.Format(@"({0} lt {1} or {0} ge {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralDate(neDay),
                                    ODataLiteral.LiteralDate(neNextDay));
                break;
              // These write the full timestamp in the "s" format, which keeps seconds and drops
              // fractional seconds.
              case "LT":
              case "GT":
              case "LE":
              case "GE":
                returnValue = String.Format(@"{0} {1} {2}",
                                    PropertyName,
                                    _operator,
                                    ODataLiteral.LiteralDateTime((DateTime)this.PropertyValue)
                                    );
                break;
              default:
                throw new System.Exception(String.Format("SilverODataRequestBuilder.Filter(): Operator '{0}' is not supported for datatype '{1}'", Operator, DataType));
            }
            break;
          // Integer ranges are inclusive for BETWEEN and strict for NOTBETWEEN. Values are written
          // with ToString.
          case "int":
            switch (compOperator)
            {
              case "BETWEEN":
                returnValue = String.Format(@"({0} ge {1} and {0} le {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralInt(PropertyValue),
                                    ODataLiteral.LiteralInt(PropertyValueRangeEnd)
                                    );
                break;
              case "NOTBETWEEN":
                returnValue = String.Format(@"({0} lt {1} or {0} gt {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralInt(PropertyValue),
                                    ODataLiteral.LiteralInt(PropertyValueRangeEnd)
                                    );
                break;
              default:
                // The string operators, such as CONTAINS, throw for integers.
                if (ComparisonOperator(compOperator))
                {
                  returnValue = String.Format(@"{0} {1} {2}",
                                    PropertyName,
                                    _operator,
                                    ODataLiteral.LiteralInt(PropertyValue)
                                    );
                }
                else
                {
                  throw new System.Exception(String.Format("SilverODataRequestBuilder.Filter(): Operator '{0}' is not supported for datatype '{1}'", Operator, DataType));
                }
                break;
            }
            break;
          // Float values go through Convert.ToString with the invariant culture, so 1.5 is written
          // with a dot in every culture.
          case "float":
            switch (compOperator)
            {
              case "BETWEEN":
                returnValue = String.Format(@"({0} ge {1} and {0} le {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralFloat(PropertyValue),
                                    SQLLiteral.LiteralFloat(PropertyValueRangeEnd)
                                    );
                break;
              case "NOTBETWEEN":
                returnValue = String.Format(@"({0} lt {1} or {0} gt {2})",
                                    PropertyName,
                                    ODataLiteral.LiteralFloat(PropertyValue),
                                    SQLLiteral.LiteralFloat(PropertyValueRangeEnd)
                                    );
                break;
              default:
                if (ComparisonOperator(compOperator))
                {
                  returnValue = String.Format(@"{0} {1} {2}",
                                    PropertyName,
                                    _operator,
                                    ODataLiteral.LiteralFloat(PropertyValue)
                                    );
                }
                else
                {
                  throw new System.Exception(String.Format("SilverODataRequestBuilder.Filter(): Operator '{0}' is not supported for datatype '{1}'", Operator, DataType));
                }
                break;
            }
            break;
          default:
            // Untyped values are written with the invariant ToString and no quoting.
            returnValue = String.Format(@"{0} {1} {2}",
                                    PropertyName,
                                    _operator,
                                    Convert.ToString(PropertyValue, System.Globalization.CultureInfo.InvariantCulture)
                                    );
            break;
        }
        return returnValue;
      }
    }

    /// <summary>
    /// True for the six plain comparisons. The int and float branches use it to choose between
    /// formatting and throwing.
    /// </summary>
    private bool ComparisonOperator(string silverOperator)
    {
      switch (silverOperator.ToUpper())
      {
        case "EQ":
        case "NE":
        case "LT":
        case "GT":
        case "LE":
        case "GE":
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// True for the seven operators whose branches build their own expression. Filter then skips
    /// the keyword mapping instead of throwing.
    /// </summary>
    private bool ComplexOperator(string silverOperator)
    {
      switch (silverOperator.ToUpper())
      {
        case "CONTAINS":
        case "NOTCONTAINS":
        case "BETWEEN":
        case "NOTBETWEEN":
        case "STARTSWITH":
        case "IN":
        case "ENDSWITH":
          return true;
        default:
          return false;
      }
    }

  }
}
