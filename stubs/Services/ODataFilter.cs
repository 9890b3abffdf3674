// Stand-in for an OData service: the expression language ($filter, $orderby, keys) of ODataService on 127.0.0.1, data from a file given at start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Silver.Stubs.Services
{
    /// <summary>
    /// Parses an OData expression (the forms of OData versions 2 to 4: eq ne gt ge lt le, and or not,
    /// parentheses, in-lists, substringof/contains/startswith/endswith, guid'..' and datetime'..' or
    /// bare guids and dates, null) into a function that computes its value for one row.
    /// A malformed expression throws FormatException.
    /// </summary>
    internal class ODataFilter
    {
        private static readonly Regex TokenPattern = new Regex(
            @"\G\s*(?:" +
            @"(?<guid>[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})(?![\w-])" +
            @"|(?<date>\d{4}-\d{2}-\d{2}(?:T[0-9:.]+(?:Z|[+-]\d{2}:\d{2})?)?)(?![\w-])" +
            @"|(?<type>[A-Za-z]+)'(?<typed>(?:[^']|'')*)'" +
            @"|'(?<string>(?:[^']|'')*)'" +
            @"|(?<number>-?\d+(?:\.\d+)?(?:[eE][+-]?\d+)?)[mMdDfFlL]?(?!\w)" +
            @"|(?<name>[A-Za-z_$][\w$./]*)" +
            @"|(?<punct>[(),])" +
            @")",
            RegexOptions.Compiled);


        private readonly List<Token> tokens = new List<Token>();
        private int position;

        private class Token
        {
            public bool IsLiteral;
            public string Text;
            public object Value;
        }

        private ODataFilter(string text)
        {
            int index = 0;
            while (index < text.Length)
            {
                if (text.Substring(index).Trim().Length == 0)
                    break;
                Match match = TokenPattern.Match(text, index);
                if (!match.Success)
                    throw new FormatException("Syntax error at position " + index + " in '" + text + "'.");
                index = match.Index + match.Length;
                if (match.Groups["guid"].Success)
                    tokens.Add(new Token { IsLiteral = true, Value = Guid.Parse(match.Groups["guid"].Value) });
                else if (match.Groups["date"].Success)
                    tokens.Add(new Token { IsLiteral = true, Value = ToDate(match.Groups["date"].Value) });
                else if (match.Groups["type"].Success)
                    tokens.Add(new Token { IsLiteral = true, Value = TypedLiteral(match.Groups["type"].Value, match.Groups["typed"].Value.Replace("''", "'")) });
                else if (match.Groups["string"].Success)
                    tokens.Add(new Token { IsLiteral = true, Value = match.Groups["string"].Value.Replace("''", "'") });
                else if (match.Groups["number"].Success)
                    tokens.Add(new Token { IsLiteral = true, Value = ToNumber(match.Groups["number"].Value) });
                else
                    tokens.Add(new Token { Text = match.Value.Trim() });
            }
        }

        /// <summary>
        /// The expression as a function of a row.
        /// </summary>
        public static Func<JObject, object> Parse(string text)
        {
            ODataFilter parser = new ODataFilter(text);
            Func<JObject, object> expression = parser.ParseOr();
            if (parser.position < parser.tokens.Count)
                throw new FormatException("Unexpected '" + (parser.tokens[parser.position].Text ?? parser.tokens[parser.position].Value) + "' in '" + text + "'.");
            return expression;
        }

        /// <summary>
        /// A key predicate, the part between the parentheses of Set(...): a single value compared with
        /// the key property.
        /// </summary>
        public static Func<JObject, bool> ParseKey(string text, string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
                throw new FormatException("The entity set has no key property.");
            // Only a lone value is taken as the key, as in Set(5) or Set('a'). OData also accepts
            // named and composite keys, such as Set(Id=5) or Set(A=1,B=2), but here they throw
            // FormatException from the tokenizer, which has no '=' token.
            object value = Parse(text)(null);
            return row => Compare(PropertyValue(row, keyName), value) == 0;
        }

        /// <summary>
        /// Splits at the separator where it stands outside parentheses and quotes.
        /// </summary>
        public static List<string> SplitTopLevel(string text, char separator)
        {
            List<string> parts = new List<string>();
            int depth = 0;
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'')
                    quoted = !quoted;
                else if (!quoted && c == '(')
                    depth++;
                else if (!quoted && c == ')')
                    depth--;
                else if (!quoted && depth == 0 && c == separator)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts.Where(p => p.Trim().Length > 0).ToList();
        }

        /// <summary>
        /// The value of a property (a path with '/' walks into nested objects) as a plain CLR value:
        /// string, decimal, bool or null; objects and arrays stay tokens.
        /// </summary>
        public static object PropertyValue(JObject row, string path)
        {
            JToken token = PropertyToken(row, path);
            return token == null ? null : ClrValue(token);
        }

        /// <summary>
        /// The JSON token of a property, or null when the row has none.
        /// </summary>
        public static JToken PropertyToken(JObject row, string path)
        {
            JToken token = row;
            foreach (string name in path.Split('/'))
            {
                token = (token as JObject)?.GetValue(name, StringComparison.Ordinal);
                if (token == null)
                    return null;
            }
            return token;
        }

        public static object ClrValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return ToNumber(((JValue)token).Value);
                case JTokenType.Boolean:
                    return (bool)token;
                case JTokenType.String:
                case JTokenType.Guid:
                case JTokenType.Date:
                    return token.ToString();
                default:
                    return token;
            }
        }

        /// <summary>
        /// Compares two values, converting a string to the other side's type (guid, date, boolean,
        /// number); null when they can't be compared (null against a value, or types that don't fit).
        /// Two nulls are equal. Strings compare ordinally, except two guids, which ignore case.
        /// </summary>
        public static int? Compare(object a, object b)
        {
            if (a == null || b == null)
                return (a == null && b == null) ? 0 : (int?)null;
            if (a is Guid || b is Guid || a is string && b is string && Guid.TryParse((string)a, out _) && Guid.TryParse((string)b, out _))
            {
                Guid x, y;
                if (Guid.TryParse(a.ToString(), out x) && Guid.TryParse(b.ToString(), out y))
                    return x.CompareTo(y);
                return null;
            }
            if (a is DateTime || b is DateTime)
            {
                DateTime? x = a is DateTime ? (DateTime)a : TryDate(a.ToString());
                DateTime? y = b is DateTime ? (DateTime)b : TryDate(b.ToString());
                return (x != null && y != null) ? x.Value.CompareTo(y.Value) : (int?)null;
            }
            if (a is bool || b is bool)
            {
                bool x, y;
                if (bool.TryParse(a.ToString(), out x) && bool.TryParse(b.ToString(), out y))
                    return x.CompareTo(y);
                return null;
            }
            if (IsNumber(a) || IsNumber(b))
            {
                decimal x, y;
                if (decimal.TryParse(Text(a), NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
                    decimal.TryParse(Text(b), NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                    return x.CompareTo(y);
                return null;
            }
            if (a is string && b is string)
                return Math.Sign(string.CompareOrdinal((string)a, (string)b));
            return null;
        }

        /// <summary>
        /// Order for $orderby: null first, then by Compare, falling back to the text.
        /// </summary>
        public static int CompareForSort(object a, object b)
        {
            if (a == null || b == null)
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            return Compare(a, b) ?? string.CompareOrdinal(Text(a), Text(b));
        }

        public static bool IsTrue(object value)
        {
            return value is bool && (bool)value;
        }

        private Func<JObject, object> ParseOr()
        {
            Func<JObject, object> left = ParseAnd();
            while (AcceptName("or"))
            {
                Func<JObject, object> l = left, r = ParseAnd();
                left = row => IsTrue(l(row)) || IsTrue(r(row));
            }
            return left;
        }

        private Func<JObject, object> ParseAnd()
        {
            Func<JObject, object> left = ParseNot();
            while (AcceptName("and"))
            {
                Func<JObject, object> l = left, r = ParseNot();
                left = row => IsTrue(l(row)) && IsTrue(r(row));
            }
            return left;
        }

        private Func<JObject, object> ParseNot()
        {
            if (AcceptName("not"))
            {
                Func<JObject, object> operand = ParseNot();
                return row => !IsTrue(operand(row));
            }
            return ParseComparison();
        }

        private Func<JObject, object> ParseComparison()
        {
            Func<JObject, object> left = ParsePrimary();
            Token next = Peek();
            string op = (next != null && !next.IsLiteral) ? next.Text.ToLowerInvariant() : "";
            // Only the six comparison operators and 'in' are read here. OData's arithmetic
            // operators (add, sub, mul, div, mod) and 'has' fall to the default, which leaves
            // their token unread, so Parse or Expect then throws FormatException where an OData
            // service would evaluate them. A unary minus before a property does not even tokenize.
            switch (op)
            {
                case "eq":
                case "ne":
                case "gt":
                case "ge":
                case "lt":
                case "le":
                    position++;
                    Func<JObject, object> right = ParsePrimary();
                    return row => Holds(op, Compare(left(row), right(row)));
                case "in":
                    position++;
                    List<Func<JObject, object>> list = ParseArguments();
                    return row =>
                    {
                        object value = left(row);
                        return list.Any(item => Compare(value, item(row)) == 0);
                    };
                default:
                    return left;
            }
        }

        private Func<JObject, object> ParsePrimary()
        {
            Token token = Next();
            if (token.IsLiteral)
            {
                object value = token.Value;
                return row => value;
            }
            if (token.Text == "(")
            {
                Func<JObject, object> inner = ParseOr();
                Expect(")");
                return inner;
            }
            if (token.Text == ")" || token.Text == ",")
                throw new FormatException("Unexpected '" + token.Text + "'.");
            Token next = Peek();
            if (next != null && next.Text == "(")
                return Function(token.Text.ToLowerInvariant(), ParseArguments());
            switch (token.Text.ToLowerInvariant())
            {
                case "null":
                    return row => null;
                case "true":
                    return row => true;
                case "false":
                    return row => false;
            }
            string path = token.Text;
            return row => row == null ? null : PropertyValue(row, path);
        }

        private List<Func<JObject, object>> ParseArguments()
        {
            List<Func<JObject, object>> arguments = new List<Func<JObject, object>>();
            Expect("(");
            Token next = Peek();
            if (next != null && next.Text == ")")
            {
                position++;
                return arguments;
            }
            do
            {
                arguments.Add(ParseOr());
            }
            while (Accept(","));
            Expect(")");
            return arguments;
        }

        private static Func<JObject, object> Function(string name, List<Func<JObject, object>> arguments)
        {
            Func<JObject, int, string> text = (row, i) =>
            {
                object value = arguments[i](row);
                return value == null ? null : Text(value);
            };
            Func<Func<string, string, bool>, int, int, Func<JObject, object>> test = (f, i, j) => row =>
            {
                string a = text(row, i), b = text(row, j);
                return a != null && b != null && f(a, b);
            };
            switch (name)
            {
                case "contains":
                    CheckCount(name, arguments, 2);
                    return test((a, b) => a.Contains(b, StringComparison.Ordinal), 0, 1);
                case "substringof":
                    CheckCount(name, arguments, 2);
                    return test((a, b) => a.Contains(b, StringComparison.Ordinal), 1, 0);
                case "startswith":
                    CheckCount(name, arguments, 2);
                    return test((a, b) => a.StartsWith(b, StringComparison.Ordinal), 0, 1);
                case "endswith":
                    CheckCount(name, arguments, 2);
                    return test((a, b) => a.EndsWith(b, StringComparison.Ordinal), 0, 1);
                // Only contains, substringof, startswith and endswith are known. Other OData
                // built-in functions, such as tolower, toupper, length, indexof, substring, year
                // or round, throw this FormatException instead of being evaluated.
                default:
                    throw new FormatException("Unknown function '" + name + "'.");
            }
        }

        private static void CheckCount(string name, List<Func<JObject, object>> arguments, int count)
        {
            if (arguments.Count != count)
                throw new FormatException("Function '" + name + "' takes " + count + " arguments.");
        }

        private static bool Holds(string op, int? comparison)
        {
            switch (op)
            {
                case "eq":
                    return comparison == 0;
                case "ne":
                    return comparison != 0;
                case "gt":
                    return comparison > 0;
                case "ge":
                    return comparison >= 0;
                case "lt":
                    return comparison < 0;
                default:
                    return comparison <= 0;
            }
        }

        private Token Peek()
        {
            return position < tokens.Count ? tokens[position] : null;
        }

        private Token Next()
        {
            if (position >= tokens.Count)
                throw new FormatException("Unexpected end of expression.");
            return tokens[position++];
        }

        private bool Accept(string text)
        {
            Token next = Peek();
            if (next != null && !next.IsLiteral && next.Text == text)
            {
                position++;
                return true;
            }
            return false;
        }

        private bool AcceptName(string name)
        {
            Token next = Peek();
            if (next != null && !next.IsLiteral && string.Equals(next.Text, name, StringComparison.OrdinalIgnoreCase))
            {
                position++;
                return true;
            }
            return false;
        }

        private void Expect(string text)
        {
            if (!Accept(text))
                throw new FormatException("Expected '" + text + "'.");
        }

        private static object TypedLiteral(string type, string value)
        {
            switch (type.ToLowerInvariant())
            {
                case "guid":
                    return Guid.Parse(value);
                case "datetime":
                case "datetimeoffset":
                    return ToDate(value);
                default:
                    return value;
            }
        }

        private static DateTime ToDate(string text)
        {
            DateTime? value = TryDate(text);
            if (value == null)
                throw new FormatException("Invalid date '" + text + "'.");
            return value.Value;
        }

        /// <summary>
        /// Dates without an offset are taken as UTC, so both sides of a comparison read alike.
        /// </summary>
        private static DateTime? TryDate(string text)
        {
            DateTime value;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value))
                return value;
            return null;
        }

        private static object ToNumber(object value)
        {
            decimal number;
            if (decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number;
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static bool IsNumber(object value)
        {
            return value is decimal || value is double;
        }

        private static string Text(object value)
        {
            if (value is bool)
                return (bool)value ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
