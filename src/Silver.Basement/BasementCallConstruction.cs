using System;
using System.Collections.Generic;
using Silver.Core;

namespace Silver.Basement
{
    /// <summary>
    /// A basement call parsed from its text:
    ///
    ///   Basement:Assembly.dll|Class.Method(parameter, parameter, ...)
    ///
    /// The prefix may also be "BasementCall:". Assembly is the library file next to this
    /// assembly, Class the class name below the Silver.Basement namespace, Method the name after
    /// the last dot. Parameters are separated by commas; "()" means none. A parameter is
    /// [type:]value, type being int, boolean, guid, float, datetime, date, time or string.
    /// Without a type, DataType stays null and the performer takes it from the property the value
    /// refers to, or uses string. A value is a literal, "SilverSession.Name" or
    /// "BusinessEntityProperty:Base.Property", or a ';'-separated list of key-value segments
    /// "key op value" (op: =, &lt;&gt;, !=, &gt;=, &lt;=, &gt;, &lt;) whose values may be such references.
    ///
    /// Example: Basement:Silver.Basement.Orders.dll|OrderValidator.IsOpen(guid:BusinessEntityProperty:Order.Id, string:status=SilverSession.Status;open=1)
    ///
    /// A text without either prefix is no basement call: Valid stays false and Errors empty. A
    /// malformed call has Valid false and the reasons in Errors.
    /// </summary>
    public class BasementCallConstruction
    {
        private static readonly string[] DataTypes = { "int", "boolean", "guid", "float", "datetime", "date", "time", "string" };
        private static readonly string[] Operators = { "<>", "!=", ">=", "<=", "=", ">", "<" };

        public BasementCallConstruction(string value)
        {
            if (value == null)
            {
                return;
            }
            string text = value.Trim();
            if (text.StartsWith("BasementCall:"))
            {
                text = text.Substring("BasementCall:".Length);
            }
            else if (text.StartsWith("Basement:"))
            {
                text = text.Substring("Basement:".Length);
            }
            else
            {
                return;
            }

            int separator = text.IndexOf('|');
            int open = text.IndexOf('(', separator + 1);
            if (separator <= 0 || open < 0 || !text.EndsWith(")"))
            {
                Errors.Add(new Error("Basement call [" + value + "] does not read as Assembly.dll|Class.Method(parameters)"));
                return;
            }
            AssemblyName = text.Substring(0, separator).Trim();
            string target = text.Substring(separator + 1, open - separator - 1).Trim();
            int dot = target.LastIndexOf('.');
            if (AssemblyName.Length == 0 || dot <= 0 || dot == target.Length - 1 || target.Contains(" "))
            {
                Errors.Add(new Error("Basement call [" + value + "]: assembly, class and method name expected"));
                return;
            }
            ClassName = target.Substring(0, dot);
            MethodName = target.Substring(dot + 1);

            string arguments = text.Substring(open + 1, text.Length - open - 2);
            if (arguments.Trim().Length > 0)
            {
                foreach (string argument in arguments.Split(','))
                {
                    Parameters.Add(ParseParameter(argument.Trim()));
                }
            }

            TypedParameters = new object[Parameters.Count];
            for (int i = 0; i < Parameters.Count; i++)
            {
                TypedParameters[i] = ToTypedValue(Parameters[i]);
            }
            Valid = Errors.Count == 0;
        }

        private static BasementCallConstructionParameter ParseParameter(string text)
        {
            BasementCallConstructionParameter parameter = new BasementCallConstructionParameter();
            int colon = text.IndexOf(':');
            if (colon > 0 && Array.IndexOf(DataTypes, text.Substring(0, colon).Trim().ToLower()) >= 0)
            {
                parameter.DataType = text.Substring(0, colon).Trim().ToLower();
                text = text.Substring(colon + 1).Trim();
            }
            parameter.Value = text;
            foreach (string part in text.Split(';'))
            {
                parameter.Segments.Add(ParseSegment(part.Trim()));
            }
            return parameter;
        }

        private static BasementCallConstructionParameterSegment ParseSegment(string text)
        {
            BasementCallConstructionParameterSegment segment = new BasementCallConstructionParameterSegment();
            int position = text.IndexOfAny(new char[] { '=', '!', '<', '>' });
            string op = position > 0 ? Array.Find(Operators, o => string.CompareOrdinal(text, position, o, 0, o.Length) == 0) : null;
            if (op != null)
            {
                segment.Type = SegmentTypes.KeyValuePair;
                segment.KeyValuePair = new BasementCallConstructionParameterSegmentKeyValuePair();
                segment.KeyValuePair.Key = text.Substring(0, position).Trim();
                segment.KeyValuePair.Operator = op;
                segment.KeyValuePair.Value = text.Substring(position + op.Length).Trim();
            }
            else
            {
                segment.Type = SegmentTypes.Value;
                segment.Value = text;
            }
            return segment;
        }

        /// <summary>
        /// The literal converted to its data type; a value referring to the session or to a
        /// property gets its typed value from the performer and stays null here.
        /// </summary>
        private object ToTypedValue(BasementCallConstructionParameter parameter)
        {
            foreach (BasementCallConstructionParameterSegment segment in parameter.Segments)
            {
                string segmentValue = (segment.Type == SegmentTypes.KeyValuePair ? segment.KeyValuePair.Value : segment.Value).ToString();
                if (segmentValue.StartsWith("SilverSession.") || segmentValue.StartsWith("BusinessEntityProperty:"))
                {
                    return null;
                }
            }
            string text = parameter.Value;
            try
            {
                switch (parameter.DataType)
                {
                    case "int":
                        return int.Parse(text);
                    case "float":
                        return float.Parse(text);
                    case "boolean":
                        return text.ToLower() == "true";
                    case "guid":
                        return text.Length > 0 ? (object)new Guid(text) : null;
                    case "datetime":
                    case "time":
                        return text.Length > 0 ? (object)DateTime.Parse(text) : null;
                    case "date":
                        return text.Length > 0 ? (object)DateTime.Parse(text).Date : null;
                    default:
                        return text;
                }
            }
            catch (Exception ex)
            {
                Errors.Add(new Error("Unable to parse value [" + text + "] to " + parameter.DataType + ": " + ex.Message));
                return null;
            }
        }

        public string AssemblyName { get; set; } = "";
        public string ClassName { get; set; } = "";
        public List<Error> Errors { get; set; } = new List<Error>();
        public string MethodName { get; set; } = "";
        public List<BasementCallConstructionParameter> Parameters { get; set; } = new List<BasementCallConstructionParameter>();
        public object[] TypedParameters { get; set; } = new object[0];
        public bool Valid { get; set; }
    }
}
