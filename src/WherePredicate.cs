/*
 * Represents one condition of a WHERE clause and renders it as SQL text for a given database type.
 * A predicate either wraps a nested AND/OR builder, whose output it returns unchanged, or holds a
 * column, operator code, data type and value, optionally with a range end, a subquery, a literal
 * list or an SQLValues list. SQL first handles operators that need no value (NEVER, null tests, IN
 * lists), then settles the data type from the declared type or the value's runtime type, maps the
 * operator code to a SQL operator, and finally formats the value through SQLLiteralEx according to
 * data type and database type.
 */
namespace Silver.BusinessEntities;

 
 using System;
 using System.Linq;
 
 public class WherePredicate : PredicateBase
  { 
  /// <summary>
  /// When set, SQL ignores every other field.
  /// </summary>
  public BuilderBase Expression = null;

  public string ColumnName = "";
  public string DataType = "";
  /// <summary>
  /// Operator codes such as EQ, NE, CONTAINS or BETWEEN, upper-cased before comparison; an empty
  /// code is treated as EQ.
  /// </summary>
  public string Operator = "";
  public object ColumnValue = null;
  /// <summary>
  /// Only read by BETWEEN and NOTBETWEEN; it must hold the same kind of value as ColumnValue for
  /// the casts in SQL to succeed.
  /// </summary>
  public object ColumnValueRangeEnd = null;
  public SilverQueryBuilder SubQuery = null;
  public string[] InValues = null;
  public SQLValues SQLValues = null;
 
  public WherePredicate(BuilderBase expression)
   {
   Expression = expression;
   }
 
  /// <summary>
  /// Used for operators that need no value, such as ISNULL, ISNOTNULL or NEVER.
  /// </summary>
  public WherePredicate(string columnName, string unaryOperator)
   {
   ColumnName = columnName;
   Operator = unaryOperator;
   }
 
  public WherePredicate(string columnName, string dataType, object value, string _operator)
   {
   ColumnName = columnName;
   DataType = dataType;
   ColumnValue = value;
   Operator = _operator;
   }
 
  public WherePredicate(string columnName, string dataType, object columnValue, object columnRangeEndValue, string _operator)
   {
   ColumnName = columnName;
   DataType = dataType;
   ColumnValue = columnValue;
    ColumnValueRangeEnd = columnRangeEndValue;
   Operator = _operator;
   }
 
  public WherePredicate(string columnName, string dataType, string inOperator, SilverQueryBuilder subQuery)
  {
  ColumnName = columnName;
  DataType = dataType;
  Operator = inOperator;
  SubQuery = subQuery;
  }
 
  public WherePredicate(string columnName, string dataType, string[] inValues, string inOperator)
  {
  ColumnName = columnName;
  DataType = dataType;
  Operator = inOperator;
  InValues = inValues;
  }
 
  public WherePredicate(string columnName, string dataType, SQLValues sqlValues, string inOperator)
  {
  ColumnName = columnName;
  DataType = dataType;
  Operator = inOperator;
  this.SQLValues = sqlValues;
  }
 
  /// <summary>
  /// The order of checks matters: value-free operators return before the data type is inspected,
  /// because GetSilverDataType reads ColumnValue's runtime type and would throw on a null value.
  /// </summary>
  public override string SQL(string oleDBType)
   {
   if (Expression != null)
     {
     return Expression.SQL(oleDBType);
     }
   else
     {
                string dataType = "";
                string whereOperator = "";
                string sqlOperator = "";
                string clausule = "";
     
     
     
     // An empty operator skips all the value-free checks and is treated as EQ further down.
     if (Operator.Length > 0)
       {
                    whereOperator = Operator.ToUpper();
       
                    // NEVER yields an always-false condition, which matches no rows.
                    if (whereOperator == "NEVER")
                        return "1 = 2";
     
                    if (whereOperator == "ISNULL")
                       return string.Format("{0} IS NULL", ColumnName);

                    if (whereOperator == "ISNOTNULL")
                       return string.Format("{0} IS NOT NULL", ColumnName);
     
                    // An empty or null guid compared with EQ or NE becomes a null test; other
                    // operators fall through to normal handling. Example: column CustomerId, EQ,
                    // value "" gives "CustomerId IS NULL".
                    if (DataType.ToLower() == "guid")
                       if (ColumnValue == null || ColumnValue.ToString() == "")
                          {
                          if (whereOperator == "EQ")
                             return string.Format("{0} IS NULL", ColumnName);

                          if (whereOperator == "NE")
                             return string.Format("{0} IS NOT NULL", ColumnName);
                          }
     
     
                    // IN and NOTIN take their list from the subquery first, then the string array,
                    // then SQLValues, and return without any data-type handling. When none of them
                    // is set, or SQLValues is empty, the result is "1 = 2", which matches nothing.
                    // Example: InValues {"1","2"} with NOTIN gives "Col NOT IN (1,2)"; the strings
                    // are joined with commas exactly as given, so any quoting must already be in
                    // them.
                    if (whereOperator == "IN" || whereOperator == "NOTIN")
                       if (SubQuery != null)
                          return string.Format("{0} {1} ({2})", ColumnName, whereOperator == "IN" ? "IN" : "NOT IN", SubQuery.SQL);
                       else
                       if(InValues != null)
                          return string.Format("{0} {1} ({2})", ColumnName, whereOperator == "IN" ? "IN" : "NOT IN", string.Join(",", InValues));
                       else
                       if(SQLValues != null && SQLValues.Count > 0)
                          {
                          string _values = "";

                          foreach(SQLValue item in  this.SQLValues)
                           {
                           // Each value is prefixed with a comma and the first comma is cut off
                           // afterwards, so values a and b become "a,b".
                           _values += "," + item.ValueToSqlValue;
                           }

                          return string.Format("{0} {1} ({2})", ColumnName, whereOperator == "IN" ? "IN" : "NOT IN", _values.Substring(1));
                          }
                          else
                          return "1 = 2";
                 
                 }
                 else
                 whereOperator = "EQ";

     
     
     // A declared data type takes precedence over the value's runtime type; the value is only
     // converted when a date or datetime column receives a string that DateTime.TryParse accepts,
     // otherwise it is kept as it is.
     if (DataType.Length > 0)
       {
                   dataType = DataType.ToLower();
       
                   // From here on ColumnValue must not be null, because its runtime type is read.
                   string dataTypeColumnValue = GetSilverDataType(ColumnValue);

                   if (dataTypeColumnValue != dataType)
                      {
                      switch (DataType.ToLower())
                       {
                       case "date":
                       case "datetime" :

                            if (dataTypeColumnValue == "string")
                               {
                               DateTime _date;

                               // Parsing uses the current culture, so the same text can yield
                               // different dates on differently configured threads.
                               if (DateTime.TryParse(ColumnValue.ToString(), out _date))
                                  {
                                  ColumnValue = _date;
                                  }
                               }
                            break;
                       }
                      }
       }
       else
       {
           // Without a declared type the runtime type decides; for example a DateTime at exactly
           // midnight counts as date and any other DateTime as datetime.
           dataType = GetSilverDataType(ColumnValue);
       }
     
     // Maps operator codes to SQL operators; STARTSWITH and ENDSWITH share LIKE and differ only in
     // where the wildcard is placed below. Any other code, including a misspelt one, throws.
     switch (whereOperator)
       {
       case "EQ" :
         sqlOperator = "=";
         break;
       case "NE" :
         sqlOperator = "<>";
         break;
       case "GT" :
         sqlOperator = ">";
         break;
       case "LT" :
         sqlOperator = "<";
         break;
       case "GE" :
         sqlOperator = ">=";
         break;
       case "LE" :
         sqlOperator = "<=";
         break;
       case "CONTAINS" :
         sqlOperator = "LIKE";
         break;
       case "NOTCONTAINS" :
         sqlOperator = "NOT LIKE";
         break;
       case "BETWEEN" :
             sqlOperator = "BETWEEN";
             break;
       case "NOTBETWEEN":
             sqlOperator = "NOT BETWEEN";
             break;
       case "STARTSWITH":
       case "ENDSWITH" :
         sqlOperator = "LIKE";
         break;
       default :
         throw new Exception(string.Format("SilverQueryBuilder.SQL(): Operator '{0}' is not supported", whereOperator));
       }

     // Literal formatting depends on the database type passed in, so the same predicate can render
     // differently per backend.
     SQLLiteralEx sqlLiteralEx = new SQLLiteralEx(oleDBType);

     // The data type selects the literal format; an unknown or empty type falls to the default
     // case.
     switch (dataType)
       {
       case "guid" :
         if (whereOperator == "EQ" || whereOperator == "NE")
            {
            // For SQLBASE the column is wrapped in @UPPER before comparison with the guid literal;
            // other backends compare the column directly.
            if(oleDBType == OLEDBTYPES.SQLBASE)
               clausule = string.Format("@UPPER({0}) {1} {2}", ColumnName, sqlOperator, sqlLiteralEx.LiteralGuid(ColumnValue.ToString()));
            else
               clausule = string.Format("{0} {1} {2}", ColumnName, sqlOperator, sqlLiteralEx.LiteralGuid(ColumnValue.ToString()));
            }
          else
            {
            throw new Exception(string.Format("SilverQueryBuilder.SQL(): Operator '{0}' is not supported for datatype '{1}'", Operator, DataType));
            }
         break;

       // For SQLBASE, string comparisons wrap the column in @UPPER and upper-case the value,
       // making them case-insensitive; MSSQLSERVER patterns get an N prefix for a Unicode literal.
       case "string" :
         switch (whereOperator)
          {
          case "CONTAINS" :
          case "NOTCONTAINS" :

            // The value is passed through LiteralStringValue and placed inside the quotes between
            // % wildcards. Example: CONTAINS "ab" on MSSQLSERVER gives "Col LIKE N'%ab%'".
            if(oleDBType == OLEDBTYPES.SQLBASE)
              clausule = string.Format("@UPPER({0}) {1} '%{2}%'", ColumnName, sqlOperator, sqlLiteralEx.LiteralStringValue(ColumnValue.ToString().ToUpper()));
            else
            if(oleDBType == OLEDBTYPES.MSSQLSERVER)
              clausule = string.Format("{0} {1} N'%{2}%'", ColumnName, sqlOperator, sqlLiteralEx.LiteralStringValue(ColumnValue.ToString()));
            else
              clausule = string.Format("{0} {1} '%{2}%'", ColumnName, sqlOperator, sqlLiteralEx.LiteralStringValue(ColumnValue.ToString()));

            break;

          case "STARTSWITH" :
             // Only a trailing % is added, so "ab" matches values beginning with ab, as in "Col
             // LIKE 'ab%'" on other backends.
             if(oleDBType == OLEDBTYPES.SQLBASE)
                clausule = string.Format("@UPPER({0}) {1} '{2}%'", ColumnName, sqlOperator, sqlLiteralEx.LiteralStringValue(ColumnValue.ToString().ToUpper()));
             else
             if (oleDBType == OLEDBTYPES.MSSQLSERVER)
                clausule = string.Format("{0} {1} N'{2}%'", ColumnName, sqlOperator, sqlLiteralEx.LiteralStringValue(ColumnValue.ToString())); 
             else
                clausule = string.Format("{0} {1} '{2}%'", ColumnName, sqlOperator, sqlLiteralEx.LiteralStringValue(ColumnValue.ToString()));

             break;
          case "ENDSWITH" :
            // Only a leading % is added, giving "Col LIKE '%ab'" outside SQLBASE and MSSQLSERVER.
            if(oleDBType == OLEDBTYPES.SQLBASE)
              clausule = string.Format("@UPPER({0}) {1} '%{2}'", ColumnName, sqlOperator, sqlLiteralEx.LiteralStringValue(ColumnValue.ToString().ToUpper()));
            else
            if (oleDBType == OLEDBTYPES.MSSQLSERVER)
              clausule = string.Format("{0} {1} N'%{2}'", ColumnName, sqlOperator, sqlLiteralEx.LiteralStringValue(ColumnValue.ToString())); 
            else
              clausule = string.Format("{0} {1} '%{2}'", ColumnName, sqlOperator, sqlLiteralEx.LiteralStringValue(ColumnValue.ToString())); 

            break;

          case "BETWEEN" :
          case "NOTBETWEEN" :
            // The format adds no quotes around the bounds, so LiteralString supplies the whole
            // literal; ColumnValueRangeEnd must be set or ToString throws.
            if(oleDBType == OLEDBTYPES.SQLBASE)
              clausule = string.Format("@UPPER({0}) {1} {2} AND {3}", ColumnName, sqlOperator, sqlLiteralEx.LiteralString(ColumnValue.ToString().ToUpper()), sqlLiteralEx.LiteralString(ColumnValueRangeEnd.ToString().ToUpper()));
            else
              clausule = string.Format("{0} {1} {2} AND {3}", ColumnName, sqlOperator, sqlLiteralEx.LiteralString(ColumnValue.ToString()), sqlLiteralEx.LiteralString(ColumnValueRangeEnd.ToString()));
            break;

          default :

              // Plain comparisons, EQ through GE, format the value with LiteralString; any other
              // code reaching here throws.
              if (ComparisonOperator(whereOperator))
                {
                  if(oleDBType == OLEDBTYPES.SQLBASE)
                    clausule = string.Format("@UPPER({0}) {1} {2}", ColumnName, sqlOperator, sqlLiteralEx.LiteralString(ColumnValue.ToString().ToUpper()));
                  else
                    clausule = string.Format("{0} {1} {2}", ColumnName, sqlOperator, sqlLiteralEx.LiteralString(ColumnValue.ToString()));
                }
              else
                {
                throw new Exception(string.Format("SilverQueryBuilder.SQL(): Operator '{0}' is not supported for datatype '{1}'", Operator, DataType));
                }

            break;
          }


         break;

       case "bool" :
       case "boolean" :
         // Only equality tests are allowed, and the value must be a boxed bool for the cast.
         if (whereOperator == "EQ" || whereOperator == "NE")
            {
            clausule = string.Format("{0} {1} {2}", ColumnName, sqlOperator, sqlLiteralEx.LiteralBoolean((bool)ColumnValue));
            }
          else
            {
            throw new Exception(string.Format("SilverQueryBuilder.SQL(): Operator '{0}' is not supported for datatype '{1}'", Operator, DataType));
            }
         break;

       // Date comparisons work on whole days by turning each one into a range bounded by
       // midnights, so a column holding times still matches its day. Example: EQ on the 5th gives
       // "(Col >= 5th AND Col < 6th)", LE on the 5th gives "Col < 6th" and GT on the 5th gives
       // "Col >= 6th". Operators without a case here, such as CONTAINS, leave the clause empty,
       // and BuilderBase.SQL then skips it.
       case "date" :

           switch (whereOperator)
           {
             case "BETWEEN" :
                  DateTime date1 = ((DateTime)ColumnValue).Date;
                  // The end day is included by moving the exclusive bound to the following
                  // midnight.
                  DateTime date2 = ((DateTime)ColumnValueRangeEnd).Date.AddDays(1);
                  clausule = string.Format("({0} >= {1} AND {0} < {2})", ColumnName, sqlLiteralEx.LiteralDate(date1), sqlLiteralEx.LiteralDate(date2));
                  break;
             case "NOTBETWEEN":
                  date1 = ((DateTime)ColumnValue).Date;
                  date2 = ((DateTime)ColumnValueRangeEnd).Date.AddDays(1);
                  clausule = string.Format("({0} < {1} OR {0} >= {2})", ColumnName, sqlLiteralEx.LiteralDate(date1), sqlLiteralEx.LiteralDate(date2));
                  break;
             case "EQ":
                  date1 = ((DateTime)ColumnValue).Date;
                  date2 = date1.AddDays(1);
                  clausule = string.Format("({0} >= {1} AND {0} < {2})", ColumnName, sqlLiteralEx.LiteralDate(date1), sqlLiteralEx.LiteralDate(date2));
                  break;
             case "NE":
                  date1 = ((DateTime)ColumnValue).Date;
                  date2 = date1.AddDays(1);
                  clausule = string.Format("({0} < {1} OR {0} >= {2})", ColumnName, sqlLiteralEx.LiteralDate(date1), sqlLiteralEx.LiteralDate(date2));
                  break;
             case "LT":
                  date1 = ((DateTime)ColumnValue).Date;
                  clausule = string.Format("{0} < {1}", ColumnName, sqlLiteralEx.LiteralDate(date1));
                  break;
             case "LE":
                  date1 = ((DateTime)ColumnValue).Date.AddDays(1);
                  clausule = string.Format("{0} < {1}", ColumnName, sqlLiteralEx.LiteralDate(date1));
                  break;
             case "GT":
                  date1 = ((DateTime)ColumnValue).Date.AddDays(1);
                  clausule = string.Format("{0} >= {1}", ColumnName, sqlLiteralEx.LiteralDate(date1));
                  break;
             case "GE":
                  date1 = ((DateTime)ColumnValue).Date;
                  clausule = string.Format("{0} >= {1}", ColumnName, sqlLiteralEx.LiteralDate(date1));
                  break;
           }
         break;

       case "time" :
       case "datetime":
           // BETWEEN keeps the times; an end value exactly at midnight is moved to the next
           // midnight so that the whole end day falls inside the range. EQ and NE compare whole
           // days like the date case, ignoring the value's time, while LT, GT, LE and GE use the
           // exact moment.
           switch (whereOperator)
           {
               case "BETWEEN":
               case "NOTBETWEEN":
                   DateTime datetime1 = (DateTime)ColumnValue;
                   DateTime datetime2 = (DateTime)ColumnValueRangeEnd;
                   if(datetime2 == datetime2.Date) datetime2 = datetime2.Date.AddDays(1);
                   clausule = string.Format("{0} {1} {2} AND {3}", ColumnName, sqlOperator, sqlLiteralEx.LiteralDateTime(datetime1), sqlLiteralEx.LiteralDateTime(datetime2));
                   break;
               case "EQ":
                   DateTime date1 = ((DateTime)ColumnValue).Date;
                   DateTime date2 = date1.AddDays(1);
                   clausule = string.Format("({0} >= {1} AND {0} < {2})", ColumnName, sqlLiteralEx.LiteralDate(date1), sqlLiteralEx.LiteralDate(date2));
                   break;
               case "NE":
                   date1 = ((DateTime)ColumnValue).Date;
                   date2 = date1.AddDays(1);
                   clausule = string.Format("({0} < {1} OR {0} >= {2})", ColumnName, sqlLiteralEx.LiteralDate(date1), sqlLiteralEx.LiteralDate(date2));
                   break;
               case "LT":
               case "GT":
               case "LE":
               case "GE":
                   clausule = string.Format("{0} {1} {2}", ColumnName, sqlOperator, sqlLiteralEx.LiteralDateTime((DateTime)ColumnValue));
                   break;
               default:
                   throw new Exception(string.Format("SilverQueryBuilder.SQL(): Operator '{0}' is not supported for datatype '{1}'", Operator, DataType));
           }
         break;

       case "int" :
         switch (whereOperator)
           {
           case "BETWEEN" :
           case "NOTBETWEEN" :
             // The range end is cast to int, so it must be a boxed int, while the start is passed
             // to LiteralInt as an object.
             clausule = string.Format("{0} {1} {2} AND {3}", ColumnName, sqlOperator, sqlLiteralEx.LiteralInt(ColumnValue), sqlLiteralEx.LiteralInt((int)ColumnValueRangeEnd));
             break;
           default :
             if (ComparisonOperator(whereOperator))
               {
               clausule = string.Format("{0} {1} {2}", ColumnName, sqlOperator, sqlLiteralEx.LiteralInt(ColumnValue));
               }
             else
               {
               throw new Exception(string.Format("SilverQueryBuilder.SQL(): Operator '{0}' is not supported for datatype '{1}'", Operator, DataType));
               }
             break;
           }
         break;

       case "float" :
         switch (whereOperator)
           {
           case "BETWEEN" :
           case "NOTBETWEEN" :
             // The range end is cast to IFormattable, so any boxed numeric value fits here.
             clausule = string.Format("{0} {1} {2} AND {3}", ColumnName, sqlOperator, sqlLiteralEx.LiteralFloat(ColumnValue), sqlLiteralEx.LiteralFloat((IFormattable)ColumnValueRangeEnd));
             break;
           default :
             if (ComparisonOperator(whereOperator))
               {
               clausule = string.Format("{0} {1} {2}", ColumnName, sqlOperator, sqlLiteralEx.LiteralFloat(ColumnValue));
               }
             else
               {
               throw new Exception(string.Format("SilverQueryBuilder.SQL(): Operator '{0}' is not supported for datatype '{1}'", Operator, DataType));
               }
             break;
           }
         break;

       default :
         // Unknown types are written via Convert.ToString with invariant culture, so 1.5 stays
         // "1.5" regardless of locale.
         clausule = string.Format("{0} {1} {2}", ColumnName, sqlOperator, Convert.ToString(ColumnValue, System.Globalization.CultureInfo.InvariantCulture));
         break;
       }

     return clausule;
     }
   }
 
  /// <summary>
  /// Reports whether the code is one of the six plain comparisons; the string, int and float
  /// branches use it to reject every other operator.
  /// </summary>
  private bool ComparisonOperator(string silverOperator)
   {
   switch(silverOperator.ToUpper())
     {
     case "EQ" :
     case "NE" :
     case "LT" :
     case "GT" :
     case "LE" :
     case "GE" :
       return true;
     default :
       return false;
     }
   }
 
  /// <summary>
  /// Reports whether the code is one of the pattern or range operators.
  /// </summary>
  private bool ComplexOperator(string silverOperator)
   {
   switch(silverOperator.ToUpper())
     {
     case "CONTAINS" :
     case "NOTCONTAINS" :
     case "BETWEEN" :
     case "NOTBETWEEN" :
     case "STARTSWITH" :
     case "ENDSWITH" :
       return true;
     default :
       return false;
     }
   }
 
  /// <summary>
  /// Reads ColumnValue's runtime type and maps it to the names the SQL switch uses; unlisted types
  /// such as Int64 or Decimal give an empty string and reach the default formatting.
  /// </summary>
  private string GetSilverDataType(object value)
   {
   string dataType = "";
 
   switch (ColumnValue.GetType().FullName)
     {
     case "System.Guid" :
       dataType = "guid";
       break;
 
     case "System.Boolean" :
       dataType = "bool";
       break;
 
     case "System.String" :
       dataType = "string";
       break;
 
     case "System.Double" :
     case "System.Single" :
       dataType = "float";
       break;
 
     case "System.DateTime" :
         DateTime date1 = (DateTime)ColumnValue;
         // A DateTime with no time part counts as date, so midnight values get whole-day
         // comparisons.
         if (date1 == date1.Date)
         dataType = "date";
       else
         dataType = "datetime";
       break;
 
     case "System.Int32" :
       dataType = "int";
       break;
 
     default :
       break;
     }
 
   return dataType;
   }
 
  };
