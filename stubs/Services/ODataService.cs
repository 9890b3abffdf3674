// Stand-in for an OData v4 service: entity sets kept in memory, served over HTTP on 127.0.0.1, data from a file given at start.
//
// Data file: one JSON object; each member names an entity set by its path below the service root
// and gives its key property and its rows. Values keep their JSON types.
//   {
//     "Customers":          { "key": "ID",     "rows": [ { "ID": 1, "Name": "Alpha", "Active": true } ] },
//     "api/v1/current/Me":  { "key": "UserID", "rows": [ { "UserID": "6a1f...", "CurrentDivision": 123 } ] },
//     "api/v1/123/system/Divisions": { "key": "Code", "rows": [ ... ] }
//   }
// A request path selects the set whose name equals the path or ends it (after a '/'), the longest
// such name winning, so a service root with its own path in front (or a Beta/ segment) still finds
// "Customers".
//
// Requests: GET Set (with $filter, $orderby, $top, $skip, $select, $apply), GET Set/$count
// (text/plain), GET/PATCH/DELETE Set(key) or Set(guid'...'), POST Set (create,
// answers 201 with the entity; a missing key is generated: the next integer, or a new guid).
// Any Authorization header is accepted. Errors answer {"error":{"code":"..","message":".."}}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Silver.Stubs.Services
{
    /// <summary>
    /// An in-memory OData v4 service over the entity sets of a JSON data file.
    /// </summary>
    public class ODataService : HttpStandIn
    {
        private static readonly Regex AggregateWith = new Regex(@"^\s*([\w/]+)\s+with\s+(\w+)\s+as\s+(\w+)\s*$");
        private static readonly Regex AggregateCount = new Regex(@"^\s*\$count\s+as\s+(\w+)\s*$");

        private readonly Dictionary<string, EntitySet> sets = new Dictionary<string, EntitySet>(StringComparer.OrdinalIgnoreCase);
        private readonly object gate = new object();

        private class EntitySet
        {
            public string Key;
            public List<JObject> Rows;
        }

        private class ServiceException : Exception
        {
            public readonly int Status;
            public readonly string Code;

            public ServiceException(int status, string code, string message)
                : base(message)
            {
                Status = status;
                Code = code;
            }
        }

        public ODataService(string dataFilePath)
        {
            JObject data = ReadJson(File.ReadAllText(dataFilePath)) as JObject;
            if (data == null)
                throw new InvalidDataException("The OData data file must hold a JSON object.");
            foreach (JProperty set in data.Properties())
            {
                sets[set.Name.Trim('/')] = new EntitySet
                {
                    Key = (string)set.Value["key"] ?? "",
                    Rows = (set.Value["rows"] as JArray ?? new JArray()).OfType<JObject>().ToList()
                };
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                try
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    lock (gate)
                    {
                        Answer(context.Request.HttpMethod.ToUpperInvariant(), context.Request.RawUrl, body, response);
                    }
                }
                catch (Exception e) when (!(e is HttpListenerException || e is ObjectDisposedException))
                {
                    ServiceException error = e as ServiceException ??
                        (e is FormatException || e is JsonException ? new ServiceException(400, "BadRequest", e.Message) : new ServiceException(500, "InternalError", e.Message));
                    JObject json = new JObject(new JProperty("error", new JObject(new JProperty("code", error.Code), new JProperty("message", error.Message))));
                    Write(response, error.Status, "application/json", json.ToString(Formatting.None));
                }
                response.Close();
            }
            catch (Exception)
            {
                // The client went away or the service was stopped.
                response.Abort();
            }
        }

        private void Answer(string method, string rawUrl, string body, HttpListenerResponse response)
        {
            int queryStart = rawUrl.IndexOf('?');
            string path = Uri.UnescapeDataString(queryStart < 0 ? rawUrl : rawUrl.Substring(0, queryStart)).Trim('/');
            Dictionary<string, string> options = ParseQuery(queryStart < 0 ? "" : rawUrl.Substring(queryStart + 1));

            bool countOnly = path.EndsWith("/$count", StringComparison.Ordinal);
            if (countOnly)
                path = path.Substring(0, path.Length - "/$count".Length);
            string key = null;
            int keyStart = path.IndexOf('(');
            if (keyStart >= 0 && path.EndsWith(")", StringComparison.Ordinal))
            {
                key = path.Substring(keyStart + 1, path.Length - keyStart - 2);
                path = path.Substring(0, keyStart);
            }
            string setName;
            EntitySet set = FindSet(path.Trim('/'), out setName);

            if (key == null)
            {
                switch (method)
                {
                    case "GET":
                        List<JObject> rows = Query(set.Rows, options, countOnly, out int total);
                        if (countOnly)
                        {
                            Write(response, 200, "text/plain", total.ToString(CultureInfo.InvariantCulture));
                            return;
                        }
                        // The collection answer holds only "value". A real OData v4 service using
                        // minimal metadata also sends "@odata.context", adds "@odata.count" when
                        // $count=true is asked for, and may page with "@odata.nextLink"; this stub
                        // writes none of these.
                        JObject result = new JObject();
                        result["value"] = new JArray(rows.Select(row => row.DeepClone()));
                        Write(response, 200, "application/json", result.ToString(Formatting.None));
                        return;
                    case "POST":
                        JObject entity = Create(set, body);
                        response.AddHeader("Location", BaseAddress + setName + "(" + KeyLiteral(entity[set.Key]) + ")");
                        Write(response, 201, "application/json", entity.ToString(Formatting.None));
                        return;
                    default:
                        throw new ServiceException(405, "MethodNotAllowed", method + " is not allowed on the entity set '" + setName + "'.");
                }
            }

            Func<JObject, bool> match = ODataFilter.ParseKey(key, set.Key);
            int index = set.Rows.FindIndex(row => match(row));
            if (index < 0)
                throw new ServiceException(404, "NotFound", "No entity with key (" + key + ") in '" + setName + "'.");
            switch (method)
            {
                case "GET":
                    JObject row = set.Rows[index];
                    string select = Option(options, "$select");
                    // The entity goes out bare, without the "@odata.context" that a real OData v4
                    // service puts in a JSON entity answer.
                    Write(response, 200, "application/json", (select == null ? row : Select(row, select)).ToString(Formatting.None));
                    return;
                case "PATCH":
                    foreach (JProperty property in ParseEntity(body).Properties())
                        set.Rows[index][property.Name] = property.Value;
                    break;
                case "DELETE":
                    set.Rows.RemoveAt(index);
                    break;
                // PUT, which OData v4 defines for replacing a whole entity, lands here and gets
                // 405 in this stub. PATCH above merges the given properties into the row, as OData
                // does.
                default:
                    throw new ServiceException(405, "MethodNotAllowed", method + " is not allowed on an entity.");
            }
            // PATCH and DELETE answer 204 with no body. This stub ignores a "Prefer:
            // return=representation" header, which a real OData v4 service may honour by sending
            // the changed entity back.
            response.StatusCode = 204;
        }

        /// <summary>
        /// The set named by the path, or by the longest name that ends the path after a '/'.
        /// </summary>
        private EntitySet FindSet(string path, out string setName)
        {
            setName = sets.Keys
                .Where(name => string.Equals(path, name, StringComparison.OrdinalIgnoreCase) ||
                               path.EndsWith("/" + name, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(name => name.Length)
                .FirstOrDefault();
            if (setName == null)
                throw new ServiceException(404, "NotFound", "Resource not found for the segment '" + path + "'.");
            return sets[setName];
        }

        /// <summary>
        /// Applies $apply, $filter, $orderby, $skip, $top and $select in that order; total is the
        /// number of rows before paging.
        /// </summary>
        private static List<JObject> Query(List<JObject> source, Dictionary<string, string> options, bool countOnly, out int total)
        {
            // Only $apply, $filter, $orderby, $skip, $top and $select are read. Any other option,
            // such as $expand, $search or $count=true, is silently ignored here, whereas a real
            // OData v4 service applies it or fails the request.
            IEnumerable<JObject> rows = source;
            string apply = Option(options, "$apply");
            if (apply != null)
                rows = Apply(rows, apply);
            string filter = Option(options, "$filter");
            if (filter != null)
            {
                Func<JObject, object> predicate = ODataFilter.Parse(filter);
                rows = rows.Where(row => ODataFilter.IsTrue(predicate(row)));
            }
            List<JObject> list = rows.ToList();
            total = list.Count;
            if (countOnly)
                return list;

            string orderBy = Option(options, "$orderby");
            if (orderBy != null)
            {
                IOrderedEnumerable<JObject> ordered = null;
                foreach (string item in ODataFilter.SplitTopLevel(orderBy, ','))
                {
                    string expression = item.Trim();
                    bool descending = false;
                    int space = expression.LastIndexOf(' ');
                    if (space > 0)
                    {
                        string direction = expression.Substring(space + 1).ToLowerInvariant();
                        if (direction == "asc" || direction == "desc")
                        {
                            descending = direction == "desc";
                            expression = expression.Substring(0, space);
                        }
                    }
                    Func<JObject, object> value = ODataFilter.Parse(expression);
                    IComparer<object> comparer = Comparer<object>.Create(ODataFilter.CompareForSort);
                    if (ordered == null)
                        ordered = descending ? list.OrderByDescending(value, comparer) : list.OrderBy(value, comparer);
                    else
                        ordered = descending ? ordered.ThenByDescending(value, comparer) : ordered.ThenBy(value, comparer);
                }
                if (ordered != null)
                    list = ordered.ToList();
            }
            int skip = Number(options, "$skip");
            int top = Number(options, "$top");
            IEnumerable<JObject> page = list.Skip(Math.Max(skip, 0));
            if (top >= 0)
                page = page.Take(top);
            string select = Option(options, "$select");
            return page.Select(row => select == null ? row : Select(row, select)).ToList();
        }

        /// <summary>
        /// The transformations of $apply, separated by '/': filter(..), groupby((p1,p2)[,aggregate(..)])
        /// and aggregate(a with sum|average|min|max as x, $count as y).
        /// </summary>
        private static IEnumerable<JObject> Apply(IEnumerable<JObject> rows, string apply)
        {
            foreach (string step in ODataFilter.SplitTopLevel(apply, '/'))
            {
                string transformation = step.Trim();
                int open = transformation.IndexOf('(');
                if (open < 0 || !transformation.EndsWith(")", StringComparison.Ordinal))
                    throw new FormatException("Invalid $apply transformation '" + transformation + "'.");
                string name = transformation.Substring(0, open).Trim().ToLowerInvariant();
                string argument = transformation.Substring(open + 1, transformation.Length - open - 2);
                switch (name)
                {
                    case "filter":
                        Func<JObject, object> predicate = ODataFilter.Parse(argument);
                        rows = rows.Where(row => ODataFilter.IsTrue(predicate(row))).ToList();
                        break;
                    case "groupby":
                        List<string> arguments = ODataFilter.SplitTopLevel(argument, ',');
                        string groupList = arguments.Count > 0 ? arguments[0].Trim() : "";
                        if (!groupList.StartsWith("(", StringComparison.Ordinal) || !groupList.EndsWith(")", StringComparison.Ordinal))
                            throw new FormatException("groupby expects a parenthesised list of properties.");
                        List<string> groupProperties = groupList.Substring(1, groupList.Length - 2).Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
                        string aggregate = arguments.Count > 1 ? arguments[1].Trim() : null;
                        if (aggregate != null && !aggregate.StartsWith("aggregate(", StringComparison.OrdinalIgnoreCase))
                            throw new FormatException("Unsupported groupby transformation '" + aggregate + "'.");
                        List<JObject> input = rows.ToList();
                        rows = input
                            .GroupBy(row => string.Join("\u0001", groupProperties.Select(p => JsonConvert.SerializeObject(ODataFilter.PropertyValue(row, p)))))
                            .Select(group => Aggregate(group.ToList(), groupProperties, aggregate == null ? "" : aggregate.Substring(10, aggregate.Length - 11), input))
                            .ToList();
                        break;
                    case "aggregate":
                        List<JObject> all = rows.ToList();
                        rows = new List<JObject> { Aggregate(all, new List<string>(), argument, all) };
                        break;
                    default:
                        throw new FormatException("Unsupported $apply transformation '" + name + "'.");
                }
            }
            return rows;
        }

        /// <summary>
        /// One output row for a group: its grouping properties and the aggregated values. A sum is an
        /// integer when the property holds only integers in all input rows, else a decimal; average is
        /// a decimal; min and max keep the value as it is.
        /// </summary>
        private static JObject Aggregate(List<JObject> group, List<string> groupProperties, string expressions, List<JObject> input)
        {
            JObject result = new JObject();
            foreach (string property in groupProperties)
                result[property] = group.Count > 0 ? ODataFilter.PropertyToken(group[0], property)?.DeepClone() ?? JValue.CreateNull() : JValue.CreateNull();
            foreach (string expression in ODataFilter.SplitTopLevel(expressions, ','))
            {
                Match count = AggregateCount.Match(expression);
                if (count.Success)
                {
                    result[count.Groups[1].Value] = (long)group.Count;
                    continue;
                }
                Match with = AggregateWith.Match(expression);
                if (!with.Success)
                    throw new FormatException("Invalid aggregate expression '" + expression + "'.");
                string path = with.Groups[1].Value;
                string alias = with.Groups[3].Value;
                List<JToken> tokens = group.Select(row => ODataFilter.PropertyToken(row, path)).Where(t => t != null && t.Type != JTokenType.Null).ToList();
                List<decimal> numbers = tokens.Select(ODataFilter.ClrValue).OfType<decimal>().ToList();
                IComparer<JToken> order = Comparer<JToken>.Create((a, b) => ODataFilter.CompareForSort(ODataFilter.ClrValue(a), ODataFilter.ClrValue(b)));
                switch (with.Groups[2].Value.ToLowerInvariant())
                {
                    case "sum":
                        bool integral = input.All(row => ODataFilter.PropertyToken(row, path) == null || ODataFilter.PropertyToken(row, path).Type != JTokenType.Float);
                        result[alias] = integral ? new JValue((long)numbers.Sum()) : new JValue(numbers.Sum());
                        break;
                    case "average":
                        result[alias] = numbers.Count == 0 ? JValue.CreateNull() : new JValue(numbers.Average());
                        break;
                    case "min":
                        result[alias] = tokens.OrderBy(t => t, order).FirstOrDefault()?.DeepClone() ?? JValue.CreateNull();
                        break;
                    case "max":
                        result[alias] = tokens.OrderByDescending(t => t, order).FirstOrDefault()?.DeepClone() ?? JValue.CreateNull();
                        break;
                    default:
                        throw new FormatException("Unsupported aggregate method '" + with.Groups[2].Value + "'.");
                }
            }
            return result;
        }

        private JObject Create(EntitySet set, string body)
        {
            JObject entity = ParseEntity(body);
            if (set.Key.Length > 0)
            {
                JToken key = entity[set.Key];
                if (key == null || key.Type == JTokenType.Null)
                {
                    // The service assigns the key: the next integer when the keys are integers, else a new guid.
                    bool integers = set.Rows.Count > 0 && set.Rows.All(row => row[set.Key] != null && row[set.Key].Type == JTokenType.Integer);
                    entity[set.Key] = integers ? new JValue(set.Rows.Max(row => (long)row[set.Key]) + 1) : new JValue(Guid.NewGuid().ToString());
                }
                else
                {
                    object value = ODataFilter.ClrValue(key);
                    if (set.Rows.Any(row => ODataFilter.Compare(ODataFilter.PropertyValue(row, set.Key), value) == 0))
                        throw new ServiceException(409, "Conflict", "An entity with key '" + key + "' already exists.");
                }
            }
            set.Rows.Add(entity);
            return entity;
        }

        private static JObject Select(JObject row, string select)
        {
            JObject result = new JObject();
            // "$select=*", which in OData v4 selects every property, finds no property named "*"
            // here and so yields an empty object.
            foreach (string name in select.Split(',').Select(n => n.Trim()))
            {
                JToken value = row.GetValue(name, StringComparison.Ordinal);
                if (value != null)
                    result[name] = value;
            }
            return result;
        }

        private static JObject ParseEntity(string body)
        {
            JObject entity = ReadJson(body) as JObject;
            if (entity == null)
                throw new FormatException("The request body must be a JSON object.");
            return entity;
        }

        /// <summary>
        /// Reads JSON keeping strings as they are (no date conversion) and decimals exact.
        /// </summary>
        private static JToken ReadJson(string text)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Decimal;
                return JToken.ReadFrom(reader);
            }
        }

        private static string KeyLiteral(JToken key)
        {
            return key != null && key.Type == JTokenType.String ? "'" + ((string)key).Replace("'", "''") + "'" : Convert.ToString(key, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Name/value pairs of the query string, unescaped ('+' is a space).
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                options[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return options;
        }

        private static string Option(Dictionary<string, string> options, string name)
        {
            string value;
            return options.TryGetValue(name, out value) && value.Trim().Length > 0 ? value : null;
        }

        /// <summary>
        /// A non-negative integer option, or -1 when it is absent.
        /// </summary>
        private static int Number(Dictionary<string, string> options, string name)
        {
            string text = Option(options, name);
            if (text == null)
                return -1;
            int value;
            if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value))
                throw new FormatException("Invalid value '" + text + "' for " + name + ".");
            return value;
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            // Only JSON answers get the OData-Version header. The text/plain $count answer and the
            // 204 answers of PATCH and DELETE go without it, while a real OData v4 service
            // includes it on its responses.
            if (contentType == "application/json")
                response.AddHeader("OData-Version", "4.0");
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
