/*
 * Serializes a BaseEntityProperties collection for Json.NET as one JSON object, with member names
 * taken from each property's OData property name. WriteJson first decides whether an Encryptor is
 * needed. It is built only when some property is marked for encryption, and its key comes from the
 * primary-key property's string value through GenerateKey. The same Encryptor then serves every
 * string property in that pass. Each value is converted according to its mapping data type, and
 * image and blob properties are left out. Reading is not supported.
 */
using System;
using Newtonsoft.Json;
using Silver.Security;

namespace Silver.BusinessEntities
{
    public class BaseEntityPropertiesConverter : JsonConverter
    {
        private string GenerateKey(string seed)
        {
            return GenerateKey(seed, 1);
        }

        /// <summary>
        /// Feeds the seed through SecurityUtils.HashCode the given number of times, passing each
        /// result back in. An empty seed gives an empty string, and zero or negative iterations
        /// return the seed unchanged. DataBinder repeats this logic to build the key for its
        /// Decryptor, so changing one copy without the other would produce different keys from the
        /// same primary key value.
        /// </summary>
        private string GenerateKey(string seed, int iterations)
        {
            string key = "";
            if (seed.Length > 0)
            {
                key = seed;
                for (int i = 0; i < iterations; i++)
                    key = SecurityUtils.HashCode(key);
            }
            return key;
        }
        

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Any value that is null or not a BaseEntityProperties causes nothing to be written at
            // all, not even a JSON null.
            BaseEntityProperties properties = value as BaseEntityProperties;
            if (properties != null)
            {
                IEncryptor encryptor = null;
                // The encryptor stays null unless some property uses encryption and a primary key
                // with a non-empty string value exists. Without it, encrypted string properties
                // fall through to their plain string value in the "string" case below.
                if (properties.Exists(p => p.Mapping.InputControl.UseEncryption == true))
                {
                    BaseEntityProperty keyProperty = properties.Find(p => p.Mapping.PrimaryKey == true);
                    if (keyProperty != null && keyProperty.ValueToString.Length > 0)
                    {
                        encryptor = new Encryptor(GenerateKey(keyProperty.ValueToString));
                    }
                }

                writer.WriteStartObject();
                foreach (BaseEntityProperty beProp in properties)
                {
                    string propName = beProp.Mapping.Domains.OData.PropertyName;
                    object propValue = beProp.Value;
                    if (beProp.ValueToString.Length == 0) propValue = null;
                    // The data type is lower-cased first, so "Guid" and "GUID" both take the
                    // "guid" case.
                    switch (beProp.Mapping.DataType.ToLower())
                    {
                        case "guid":
                            if (beProp.ValueToString.Length > 0)
                            {
                                // A value that is already a Guid is used as is. Any other value is
                                // parsed from its string form, and a string that is not a GUID
                                // throws here.
                                if (beProp.Value.GetType().FullName=="System.Guid")
                                    propValue = (Guid)beProp.Value;
                                else
                                    propValue = new Guid(beProp.ValueToString);
                            }
                            else {
                                propValue = null;
                            }
                            break;

                        case "boolean":
                            // Only "true" in any letter case, or "1", gives true. Every other
                            // string, including an empty one, writes false rather than null.
                            propValue = (beProp.ValueToString.ToLower() == "true" || beProp.ValueToString=="1");
                            break;
                            
                        case "datetime":
                        case "time":
                            if (beProp.ValueToString.Length > 0) {
                                // A non-empty string is taken to mean Value holds a DateTime.
                                // SpecifyKind only relabels the kind as UTC without shifting the
                                // clock, so 10:00 stays 10:00 but is written with a UTC marker.
                                DateTime dt = (DateTime)beProp.Value;
                                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                propValue = dt;
                            }
                            else {
                                propValue = null;
                            }
                            break;
                        
                        // Handled exactly like datetime; any time-of-day part is kept.
                        case "date":
                            if (beProp.ValueToString.Length>0) {
                                DateTime dt = (DateTime)beProp.Value;
                                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                                propValue = dt;
                            }
                            else {
                                propValue = null;
                            }
                            break;

                        case "string":
                            // SaveEncoded takes precedence over UseEncryption, so a property with
                            // both flags is written as the HashCode output.
                            if (beProp.Mapping.InputControl.SaveEncoded)
                            {
                                propValue = SecurityUtils.HashCode(beProp.ValueToString);
                            }
                            else
                            if (beProp.Mapping.InputControl.UseEncryption && encryptor != null)
                            {
                                propValue = encryptor.Encrypt(beProp.ValueToString);
                            }
                            else
                            {
                                propValue = beProp.ValueToString;
                            }
                            break;

                        case "int":
                            if (beProp.ValueToString.Length > 0)
                            {
                                // The string is parsed as a decimal in the current culture and
                                // rounded half away from zero, so "2.5" becomes 3 and "-2.5"
                                // becomes -3. Values outside the Int32 range make ToInt32 throw.
                                decimal decimalValue = decimal.Parse(beProp.ValueToString);
                                decimal roundedValue = Math.Round(decimalValue, 0, MidpointRounding.AwayFromZero);
                                propValue = decimal.ToInt32(roundedValue);
                            }
                            else {
                                // An empty int is written as 0 rather than null.
                                propValue = 0;
                            }
                                
                            break;
                        
                        case "float":
                            if (beProp.ValueToString.Length>0) {
                                // Parsed with the current culture's number format; an empty value
                                // becomes 0f.
                                propValue = float.Parse(beProp.ValueToString);
                            }
                            else {
                                propValue = 0f;
                            }
                                
                            break;

                        case "oledbimage":
                            // Clearing the name makes the check after the switch skip this
                            // property, so image and blob columns never appear in the JSON.
                            propName = "";
                            break;

                        case "oledbblob":
                            propName = "";
                            break;

                        default:
                            // Any unlisted data type is written as its string form.
                            propValue = beProp.ValueToString;
                            break;
                    }
                    if (propName.Length > 0)
                    {
                        writer.WritePropertyName(propName);
                        writer.WriteValue(propValue);
                    }
                }
                writer.WriteEndObject();
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Any attempt to deserialize with this converter throws.
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            // Only the exact BaseEntityProperties type matches; a subclass is not handled by this
            // converter.
            return (objectType == typeof(BaseEntityProperties));
        }
    }

}
