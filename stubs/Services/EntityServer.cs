// Stand-in for the Entity Server: answers the ESERepository and ESCRepository XML messages on 127.0.0.1, data from a file given at start.
//
// Data file (JSON): per base entity name its key property (optional) and its records; values are kept as text.
//   {
//     "Account": { "Key": "ID", "Records": [ { "ID": "1", "Name": "Acme", "Created": "2024-12-25T10:00:00" } ] }
//   }
// Messages (POST to any path, root SilverEntityServerMessage):
//   Request/BaseEntity (ESERepository) or Request/BaseEntities/BaseEntity (ESCRepository), @name, with one Create,
//   Retrieve or Update child holding Properties/Property (@name, @value):
//     Create   stores the sent values as a new record; an empty or missing key gets the next number (a new guid when
//              the existing keys are not numbers); a key already present is an error.
//     Retrieve answers the first record whose values equal every sent value; one without values answers an empty record.
//     Update   finds the record by its key (so the base entity needs one) and sets the sent values.
//   The answer is Response/BaseEntity/<Create|Retrieve|Update executionResult="true|false">/Properties/Property
//   holding the record as stored.
//   Request/BusinessEntityList with Configuration/BaseEntities/BaseEntity (@name) and GetEntities/Properties/Property:
//     the first listed base entity found in the data is listed; every record whose values equal every sent value is
//     answered as Response/BusinessEntityList/GetEntities/ListItem/Properties/Property (@name "BaseEntity.Property").
// A request that cannot be served (malformed message, unknown base entity, no matching record) is answered with
// executionResult="false" and Errors/Error under the root. Values are compared ignoring case, a missing value counts
// as empty; "dd-MM-yyyy HH:mm:ss" values are stored as "yyyy-MM-ddTHH:mm:ss" and "{guid}" values without braces.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Silver.Stubs.Services
{
    public class EntityServer : HttpStandIn
    {
        private class Table
        {
            public string Key = "";
            public List<Dictionary<string, string>> Records = new List<Dictionary<string, string>>();
        }

        private readonly Dictionary<string, Table> tables = new Dictionary<string, Table>();

        public EntityServer(string dataFile)
        {
            JObject data;
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(dataFile)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                data = JObject.Load(reader);
            }
            foreach (JProperty baseEntity in data.Properties())
            {
                Table table = new Table();
                table.Key = (string)baseEntity.Value["Key"] ?? "";
                foreach (JObject record in (JArray)baseEntity.Value["Records"] ?? new JArray())
                {
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    foreach (JProperty field in record.Properties())
                    {
                        // Numbers and booleans keep their JSON spelling; null becomes empty.
                        JToken value = field.Value;
                        values[field.Name] = value.Type == JTokenType.Null ? "" : value.Type == JTokenType.String ? (string)value : value.ToString(Newtonsoft.Json.Formatting.None);
                    }
                    table.Records.Add(values);
                }
                tables[baseEntity.Name] = table;
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                byte[] answer = new UTF8Encoding(false).GetBytes(Answer(body));
                context.Response.ContentType = "text/xml";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away before the answer was written.
                context.Response.Abort();
            }
        }

        private string Answer(string body)
        {
            XmlDocument answer = new XmlDocument();
            answer.LoadXml("<SilverEntityServerMessage><Response /></SilverEntityServerMessage>");
            XmlNode response = answer.DocumentElement.FirstChild;
            List<string> errors = new List<string>();

            XmlDocument message = new XmlDocument();
            try
            {
                message.LoadXml(body);
            }
            catch (XmlException e)
            {
                message = null;
                errors.Add("Malformed message: " + e.Message);
            }
            XmlNode request = message?.SelectSingleNode("/SilverEntityServerMessage/Request");
            XmlNode list = request?.SelectSingleNode("BusinessEntityList");
            XmlNode baseEntity = request?.SelectSingleNode("BaseEntity|BaseEntities/BaseEntity");
            lock (tables)
            {
                if (list != null)
                {
                    GetEntities(list, response, errors);
                }
                else if (baseEntity != null)
                {
                    Crud(baseEntity, response, errors);
                }
                else if (message != null)
                {
                    errors.Add("Malformed message: no Request/BaseEntity, Request/BaseEntities/BaseEntity or Request/BusinessEntityList");
                }
            }

            if (errors.Count > 0)
            {
                XmlNode errorsNode = Add(answer.DocumentElement, "Errors");
                foreach (string error in errors)
                {
                    Add(errorsNode, "Error").InnerText = error;
                }
            }
            return answer.OuterXml;
        }

        private void Crud(XmlNode baseEntity, XmlNode response, List<string> errors)
        {
            string name = Attribute(baseEntity, "name");
            XmlElement answerEntity = Add(response, "BaseEntity");
            answerEntity.SetAttribute("name", name);
            XmlNode method = baseEntity.SelectSingleNode("Create|Retrieve|Update");
            if (method == null)
            {
                errors.Add("Malformed message: BaseEntity " + name + " has no Create, Retrieve or Update");
                return;
            }
            XmlElement answerMethod = Add(answerEntity, method.Name);

            Dictionary<string, string> values = Values(method);
            Dictionary<string, string> record = null;
            Table table;
            if (!tables.TryGetValue(name, out table))
            {
                errors.Add("Unknown base entity " + name);
            }
            else if (method.Name == "Create")
            {
                record = Create(name, table, values, errors);
            }
            else if (method.Name == "Retrieve" && values.Count == 0)
            {
                // A new entity is fetched with nothing to search by: it gets an empty record, not the first one stored.
                record = new Dictionary<string, string>();
            }
            else if (method.Name == "Retrieve")
            {
                record = table.Records.Find(r => Matches(r, values));
                if (record == null)
                {
                    errors.Add("No record of " + name + " matches " + Describe(values));
                }
            }
            else
            {
                record = Update(name, table, values, errors);
            }

            answerMethod.SetAttribute("executionResult", record != null ? "true" : "false");
            if (record != null)
            {
                AddProperties(answerMethod, "", record);
            }
        }

        private Dictionary<string, string> Create(string name, Table table, Dictionary<string, string> values, List<string> errors)
        {
            if (table.Key.Length > 0)
            {
                string key = Value(values, table.Key);
                if (key.Length == 0)
                {
                    values[table.Key] = NewKey(table);
                }
                else if (table.Records.Exists(r => Same(Value(r, table.Key), key)))
                {
                    errors.Add("A record of " + name + " with " + table.Key + " " + key + " already exists");
                    return null;
                }
            }
            table.Records.Add(values);
            return values;
        }

        private Dictionary<string, string> Update(string name, Table table, Dictionary<string, string> values, List<string> errors)
        {
            if (table.Key.Length == 0)
            {
                errors.Add("Base entity " + name + " has no key to update by");
                return null;
            }
            string key = Value(values, table.Key);
            Dictionary<string, string> record = table.Records.Find(r => key.Length > 0 && Same(Value(r, table.Key), key));
            if (record == null)
            {
                errors.Add("No record of " + name + " with " + table.Key + " " + key);
                return null;
            }
            foreach (KeyValuePair<string, string> value in values)
            {
                record[value.Key] = value.Value;
            }
            return record;
        }

        private void GetEntities(XmlNode list, XmlNode response, List<string> errors)
        {
            XmlElement answerList = Add(response, "BusinessEntityList");
            answerList.SetAttribute("name", Attribute(list, "name"));
            XmlElement answerGetEntities = Add(answerList, "GetEntities");

            string name = null;
            Table table = null;
            foreach (XmlNode baseEntity in list.SelectNodes("Configuration/BaseEntities/BaseEntity"))
            {
                if (tables.TryGetValue(Attribute(baseEntity, "name"), out table))
                {
                    name = Attribute(baseEntity, "name");
                    break;
                }
            }
            XmlNode getEntities = list.SelectSingleNode("GetEntities");
            if (table == null || getEntities == null)
            {
                errors.Add(getEntities == null ? "Malformed message: BusinessEntityList has no GetEntities" : "No known base entity in list " + Attribute(list, "name"));
                answerGetEntities.SetAttribute("executionResult", "false");
                return;
            }

            Dictionary<string, string> search = Values(getEntities);
            foreach (Dictionary<string, string> record in table.Records)
            {
                if (Matches(record, search))
                {
                    AddProperties(Add(answerGetEntities, "ListItem"), name + ".", record);
                }
            }
            answerGetEntities.SetAttribute("executionResult", "true");
        }

        private static Dictionary<string, string> Values(XmlNode method)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (XmlNode property in method.SelectNodes("Properties/Property"))
            {
                values[Attribute(property, "name")] = Normalize(Attribute(property, "value"));
            }
            return values;
        }

        private static bool Matches(Dictionary<string, string> record, Dictionary<string, string> search)
        {
            foreach (KeyValuePair<string, string> value in search)
            {
                if (!Same(Value(record, value.Key), value.Value))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Same(string left, string right)
        {
            return string.Equals(Normalize(left), Normalize(right), StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string value)
        {
            DateTime date;
            Guid guid;
            if (DateTime.TryParseExact(value, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            }
            if (value.StartsWith("{") && value.EndsWith("}") && Guid.TryParse(value, out guid))
            {
                return value.Substring(1, value.Length - 2);
            }
            return value;
        }

        private static string NewKey(Table table)
        {
            long max = 0;
            foreach (Dictionary<string, string> record in table.Records)
            {
                long key;
                if (!long.TryParse(Value(record, table.Key), NumberStyles.Integer, CultureInfo.InvariantCulture, out key))
                {
                    return Guid.NewGuid().ToString();
                }
                max = Math.Max(max, key);
            }
            return (max + 1).ToString(CultureInfo.InvariantCulture);
        }

        private static string Value(Dictionary<string, string> values, string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : "";
        }

        private static string Describe(Dictionary<string, string> values)
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, string> value in values)
            {
                parts.Add(value.Key + "=" + value.Value);
            }
            return parts.Count > 0 ? string.Join(", ", parts) : "(no properties)";
        }

        private static void AddProperties(XmlNode parent, string prefix, Dictionary<string, string> record)
        {
            XmlNode properties = Add(parent, "Properties");
            foreach (KeyValuePair<string, string> value in record)
            {
                XmlElement property = Add(properties, "Property");
                property.SetAttribute("name", prefix + value.Key);
                property.SetAttribute("value", value.Value);
            }
        }

        private static XmlElement Add(XmlNode parent, string name)
        {
            XmlElement element = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(element);
            return element;
        }

        private static string Attribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            return attribute != null ? attribute.Value : "";
        }
    }
}
