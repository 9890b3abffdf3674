using System;

namespace Silver.BusinessEntities;
/// <summary>
/// SQLValue uses OLE SQL and OLE Database data type conversions for translating .NET framework types
/// into values that can be sent to a database as raw values or as ODBC SQL statements. It supports raw parameter
/// passing or inline parameter passing. If the OleDBType is MSACCESS then the SQLValueType will automatically be
/// set to PARAMETER. ** IMPORTANT ** A benefit of this class is it can automatically convert the type
/// Silver.BusinessEntities.SQLNull.Value (which is NOT a DBNull.Value) to DBNull.Value so nulls can be passed
/// without knowing the Type of the value to be set to null using DBNull.Value.
/// </summary>
public class SQLValue {
	/// <summary>
	/// The raw value.
	/// </summary>
	private object value;
	private string dataType = "";
	private string oleDBType = "";
	/// <summary>
	/// Contructor. Instances of this class when added to the collections class will default to the 
	/// cllection's OLE DB Type when this is not explicitly set.
	/// </summary>
	public SQLValue(object value) {
		this.value = value;
	}
	/// <summary>
	/// Contructor with an explicit data type.
	/// </summary>
	public SQLValue(object value, string dataType) {
		this.value = value;
		this.dataType = dataType;
	}
	public object Value {
		get {
			return value;
		}
	}
	public string ValueToString {
		get {
			return (value == null || value == System.DBNull.Value) ? "" : value.ToString();
		}
	}
	/// <summary>
	/// Only oledbimage values held as byte arrays or strings become parameters; everything else is
	/// rendered inline.
	/// </summary>
	public SQLValueType ValueType {
		get {
			if (dataType.ToLower() == "oledbimage" && value != null && value != DBNull.Value && (value.GetType().FullName == "System.Byte[]" || value.GetType().FullName == "System.String")) {
				return SQLValueType.Parameter;
			}
			else {
				return SQLValueType.Value;
			}
		}
	}
	/// <summary>
	/// Returns the parameter placeholder "?" for all OLE DB types.
	/// </summary>
	public string ParameterPlaceHolder {
		// Every provider gets the same "?" placeholder.
		get {
			if (oleDBType == OLEDBTYPES.MSSQLSERVER || oleDBType == OLEDBTYPES.SQLBASE) {
				return "?";
			}
			else {
				return "?";
			}
		}
	}
	/// <summary>
	/// Inline rendering of a value. This will not represent the SQLNameValue type, but can
	/// be used if type is SQLValueType.Value.
	/// IF TYPE IS NOT SET THEN THIS CAN'T QUITE WORK THE WAY IT SHOULD.
	/// </summary>
	public string ValueToSqlValue {
		get {
			SQLLiteralEx sqlLiteral = new (oleDBType);
			switch (ValueType) {
				case SQLValueType.Parameter:
					return ParameterPlaceHolder;
				case SQLValueType.Value:
					if (value == null || value == DBNull.Value) {
						return "NULL";
					}
					// An explicit data type wins over the one inferred from the value's runtime
					// type.
					string type = DataType.Trim().ToLower();
					if (type.Length == 0) {
						type = DataTypeFromValue;
					}
					switch (type.ToLower()) {
						case "guid":
							return sqlLiteral.LiteralGuid(Value.ToString());
						case "string":
							return sqlLiteral.LiteralString(Value.ToString());
						case "bool":
						case "boolean":
							// The casts throw when the declared type does not match the value,
							// e.g. "bool" with a string value.
							return sqlLiteral.LiteralBoolean((bool)Value);
						case "date":
							return sqlLiteral.LiteralDate(((DateTime)Value).Date);
						case "time":
						case "datetime":
							if (Value is DateTime dt) {
								return sqlLiteral.LiteralDateTime(dt);
							}
							// Non-DateTime time/datetime values (e.g. a DateTimeOffset
							// sent with an explicit datetime column type) are parsed from
							// their text form before being rendered.
							else if (DateTime.TryParse(Value.ToString(), out DateTime parsed))
								return sqlLiteral.LiteralDateTime(parsed);
							else {
								return sqlLiteral.LiteralString(Value.ToString());
							}
						case "int":
							return sqlLiteral.LiteralInt(Value);
						case "float":
							// A double keeps its digits and a float its own; other values are
							// converted to double.
							return sqlLiteral.LiteralFloat(Value as IFormattable ?? Convert.ToDouble(Value));
					}
					break;
			}
			// Unknown types, such as decimal or long, fall back to a quoted string literal of
			// ToString().
			return sqlLiteral.LiteralString(Value.ToString());
		}
	}
	/// <summary>
	/// Return the data type as specified in the constructor. If no data type was
	/// specified then return just an empty string.
	/// </summary>
	public string DataType {
		get {
			return dataType;
		}
	}
	/// <summary>
	/// Return the data type based on the type derived from the value. If the value is null or
	/// DBNull.Value then an empty string will be returned.
	/// </summary>
	public string DataTypeFromValue {
		get {
			string type = "";
			if (value != null && value != DBNull.Value) {
				switch (value.GetType().FullName) {
					case "System.Guid":
						type = "guid";
						break;
					case "System.Boolean":
						type = "bool";
						break;
					case "System.String":
						type = "string";
						break;
					case "System.Double":
					case "System.Single":
						type = "float";
						break;
					case "System.DateTime":
						DateTime _value = (DateTime)value;
						// A DateTime with no time part counts as a date, so midnight values lose
						// their time when rendered inline.
						if (_value == _value.Date) {
							type = "date";
						}
						else {
							type = "datetime";
						}
						break;
					case "System.Int32":
						type = "int";
						break;
				}
			}
			return type;
		}
	}
	/// <summary>
	/// This is normally set upon creation of the object with the value the SQLValues class is instantiated
	/// with. It effects how the ParameterPlaceHolder property is rendered, but is also a safe way of
	/// changing it. Changing it is safe because no data is lost.
	/// </summary>
	public string OleDBType {
		get {
			return oleDBType;
		}
		set {
			oleDBType = value;
		}
	}
}
