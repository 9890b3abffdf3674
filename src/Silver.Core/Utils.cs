/*
 * Converts between text and typed values for property data types. Cast reads text as int, float,
 * double, decimal, bool, Guid or DateTime, trying invariant culture before the current one, and
 * gives DBNull.Value on failure. XmlEncode writes typed values back in culture-independent forms.
 * So a value that is cast and then encoded can come back in a different but equal spelling, such
 * as "1" becoming "true".
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Xml;

namespace Silver.Core
{
    public static class Utils
    {
        /// <summary>
        /// Converts text to the CLR type of a property data type ("int", "float", "datetime", ...):
        /// invariant culture first, then the current culture. Gives DBNull.Value when the text is
        /// empty or cannot be read as that type; unknown data types return the text.
        /// </summary>
        public static object Cast(string stringValue, string dataType)
        {
            // A null data type becomes empty and falls to the default branch. Matching ignores
            // case, so "INT" and "Int" both take the int branch.
            string type = (dataType ?? "").ToLowerInvariant();
            // This check comes before the emptiness test, so for the string type an empty or null
            // value stays as it is and does not become DBNull.Value.
            if (type == "string")
            {
                return stringValue;
            }
            // Because this check comes before the switch, an unknown data type with empty text
            // also gives DBNull.Value.
            if (string.IsNullOrEmpty(stringValue))
            {
                return DBNull.Value;
            }
            // Parsing uses the trimmed text, but the default branch returns the original,
            // untrimmed text.
            string s = stringValue.Trim();
            switch (type)
            {
                case "int":
                case "integer":
                    // Overflow makes TryParse fail, so "3000000000" as int gives DBNull.Value and
                    // does not throw.
                    return ParseNumber<int>(s, NumberStyles.Integer);
                case "float":
                    return ParseNumber<float>(s, NumberStyles.Float);
                case "double":
                    return ParseNumber<double>(s, NumberStyles.Float);
                case "decimal":
                    return ParseNumber<decimal>(s, NumberStyles.Float);
                case "bool":
                case "boolean":
                    if (bool.TryParse(s, out bool b))
                    {
                        return b;
                    }
                    // bool.TryParse ignores case for true and false; "1" and "0" are the only
                    // other texts accepted, so "yes" gives DBNull.Value.
                    return s == "1" ? true : s == "0" ? false : DBNull.Value;
                case "guid":
                    return Guid.TryParse(s, out Guid g) ? g : DBNull.Value;
                case "datetime":
                case "date":
                case "time":
                    // An ambiguous day and month order is read the way invariant culture reads it;
                    // the current culture is tried only for text that invariant culture rejects.
                    if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt)
                        || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt))
                    {
                        // For "date" the time part is dropped. For "time" the full DateTime is
                        // kept, so text with only a time carries today's date.
                        return type == "date" ? dt.Date : dt;
                    }
                    return DBNull.Value;
                default:
                    return stringValue;
            }
        }

        /// <summary>
        /// The value as XML text (xsd formats: true/false, invariant numbers, ISO dates and times).
        /// Not entity-escaped: callers put it into InnerText or an attribute value.
        /// </summary>
        public static string XmlEncode(object basementCallEvaluateValue, string dataType)
        {
            object value = basementCallEvaluateValue;
            if (value == null || value == DBNull.Value)
            {
                return "";
            }
            if (value is bool b)
            {
                // XmlConvert writes lower-case true or false, unlike bool.ToString, which writes
                // True or False.
                return XmlConvert.ToString(b);
            }
            if (value is DateTime dt)
            {
                switch ((dataType ?? "").ToLowerInvariant())
                {
                    case "date":
                        return dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    case "time":
                        return dt.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                    default:
                        // Any data type other than date or time gets the round-trip form, which
                        // keeps the Kind, for example a trailing Z for a UTC value.
                        return XmlConvert.ToString(dt, XmlDateTimeSerializationMode.RoundtripKind);
                }
            }
            if (value is TimeSpan ts)
            {
                // The constant format writes [-][d.]hh:mm:ss[.fffffff], so one day, two hours,
                // three minutes and four seconds becomes 1.02:03:04.
                return ts.ToString("c", CultureInfo.InvariantCulture);
            }
            // Other values use invariant culture, so 1.5 is written with a dot even under a
            // culture that uses a decimal comma.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The INumberBase constraint lets one method parse all four numeric types; it returns a
        /// boxed T or DBNull.Value.
        /// </summary>
        private static object ParseNumber<T>(string s, NumberStyles style) where T : INumberBase<T>
        {
            // The Float style does not allow thousands separators, so "1,5" fails under invariant
            // culture and can then be read as 1.5 by a comma-decimal current culture, while "1.5"
            // succeeds on the first try.
            if (T.TryParse(s, style, CultureInfo.InvariantCulture, out T result)
                || T.TryParse(s, style, CultureInfo.CurrentCulture, out result))
            {
                return result;
            }
            return DBNull.Value;
        }
    }
}
