/*
 * Formats a primary key value as an OData literal according to its declared data type. Guid and
 * int values are converted from their text form when needed, while unlisted types fall back to
 * ODataLiteral.Literal by runtime type.
 */
using System;

namespace Silver.BusinessEntities.OData
{
  /// <summary>
  /// Represents a OData primary key predicate element
  /// </summary>
  public class KeyPredicate
  {
    private Object value = null;
    private string dataType = "";

    public KeyPredicate()
    { }

    public KeyPredicate(Object value, string dataType)
    {
      this.value = value;
      this.dataType = dataType;
    }

    public object Value
    {
      get { return value; }
      set { this.value = value; }
    }

    public string DataType
    {
      get { return dataType; }
      set { dataType = value; }
    }

    public override string ToString()
    {
      string returnValue = "";
      if (value == null)
      {
        // A null value gives null whatever the data type.
        returnValue = "null";
      }
      else
      {
        // dataType must not be null; the default empty string goes to the runtime-type fallback.
        switch (dataType.ToLower())
        {
          case "guid":
            if (value.GetType().FullName == "System.Guid")
            {
              returnValue = ODataLiteral.LiteralGuid((Guid)value);
            }
            else
            {
              // Non-Guid values are parsed from their text, which throws FormatException when the
              // text is not a valid Guid.
              returnValue = ODataLiteral.LiteralGuid(new Guid(value.ToString()));
            }
            break;
          case "string":
            if (value.GetType().FullName == "System.String")
            {
              returnValue = ODataLiteral.LiteralString((String)value);
            }
            else
            {
              returnValue = ODataLiteral.LiteralString(value.ToString());
            }
            break;
          case "int":
            if (value.GetType().FullName == "System.Int")
            {
              returnValue = ODataLiteral.LiteralInt((Int32)value);
            }
            else
            {
              // Parsing the text lets a string key such as "42" become 42; text that is not a
              // whole number throws FormatException.
              returnValue = ODataLiteral.LiteralInt(Int32.Parse(value.ToString()));
            }
            break;
          default:
            returnValue = ODataLiteral.Literal(value);
            break;
        }
      }
      return returnValue;
    }
  }
}
