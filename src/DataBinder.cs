/*
 * Moves values between entity properties and outside data: DataRows from the data layer, OData
 * JSON dictionaries, and outgoing dictionaries or JSON. Each inbound path chooses a source column
 * or key from the mapping for the given domain (OleDB, ESE, ESERepository or OData). It then
 * converts booleans, images and nulls by mapping data type and records problems in the shared
 * Errors list. After DataRowToBaseEntity or JsonDictionaryToBaseEntity binds values,
 * DecryptProperties reverses the encryption that BaseEntityPropertiesConverter applies. It uses a
 * key derived from the primary key value, so it has to run after the key property is bound.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Newtonsoft.Json;
using Silver.Security;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// DataBinder for processing object adapters to and from specified datarows
    /// </summary>
    [Serializable()]
    public class DataBinder
    {
        /// <summary>
        /// Never cleared, so errors from every call on the same instance add up here.
        /// </summary>
        private Errors errors = new Errors();

        /// <summary>
        /// DataBinder constructor
        /// </summary>
        public DataBinder()
        {
        }

        public string BaseEntityToJson(BaseEntityProperties baseEntityProperties)
        {
            // Because the converter is used, image and blob properties are dropped, and strings
            // marked SaveEncoded or UseEncryption come out hashed or encrypted.
            return JsonConvert.SerializeObject(baseEntityProperties, Formatting.Indented, new BaseEntityPropertiesConverter());
        }


        /// <summary>
        /// Binds dataRow to BusinessEntity
        /// </summary>
        /// <param name="dataRow">The DataRow as returned by SilverDataLayer</param>
        /// <param name="businessEntity">the (subclassed) BusinessEntity</param>
        public void DataRowToBusinessEntity(DataRow dataRow, IBusinessEntity businessEntity)
        {
            bool keyPropertyUsesMapping = false;
            // A base entity with Behaviour "Main" must exist, because Domain is read from the Find
            // result. For domains other than OleDB and ESE, the key is not rebuilt.
            switch (businessEntity.BaseEntities.Find(p => p.Behaviour == "Main").Domain)
            {
                case "OleDB":
                    keyPropertyUsesMapping = (businessEntity.KeyProperty.Base.Mapping.Domains.OleDB.DataColumnName.Length == 0);
                    break;
                case "ESE":
                    keyPropertyUsesMapping = (businessEntity.KeyProperty.Base.Mapping.Domains.ESE.DataColumnName.Length == 0);
                    break;
            }

            // When the main key property has no column name, its value is built by joining the
            // key-part columns with "|". For example, parts 12 and "A" give "12|A".
            if (keyPropertyUsesMapping)
            {//bepm.DataColumnName was not specified in config (for the keypartproperties), so we have to determine it using the fieldlist
                string keyValue = "";
                foreach (BusinessEntityProperty sbelProp in businessEntity.KeyPartProperties)
                {
                    // A name of the form "[A].[B]" becomes "[A_B]", and that text must match a
                    // column name in the row.
                    string dataColumnName = sbelProp.Mapping.FullyQualifiedListPropertyName.Replace("].[", "_");
                    if (keyValue == "") keyValue = dataRow[dataColumnName].ToString(); else keyValue += "|" + dataRow[dataColumnName].ToString();
                }
                businessEntity.KeyProperty.Value = keyValue;
            }

            
            // Only the mapping's domain is used here. Every property is visited again for each
            // mapping, reading the column chosen from that property's own base mapping.
            foreach (BaseEntityConfigurationMapping bem in businessEntity.Configuration.BaseEntityMappings)
            {
                string domain = bem.BaseEntity.Domain;
                foreach (BusinessEntityProperty sbelProp in businessEntity.Properties)
                {
                    string maindatacolumnName = "";
                    switch (domain)
                    {
                        case "OleDB":
                            maindatacolumnName = sbelProp.Mapping.Base.Domains.OleDB.DataColumnName;
                            break;
                        case "ESE":
                            maindatacolumnName = sbelProp.Mapping.Base.Domains.ESE.DataColumnName;
                            break;
                    }
                    // Properties without a column in this domain are skipped, as are all
                    // properties when the domain is neither OleDB nor ESE.
                    if (maindatacolumnName.Length > 0)
                    {
                        // All brackets are removed from the alias, so "[A].[B]" is looked up as
                        // "A.B".
                        string dataColumnName = sbelProp.Mapping.FullyQualifiedListPropertyAlias.Replace("[", "").Replace("]", "");
                        object dataColumnValue = dataRow[dataColumnName];
                        if (dataColumnValue != null)
                        {
                            // DBNull is turned into null so the type cases below test only one
                            // empty form.
                            if (Convert.IsDBNull(dataColumnValue))
                                dataColumnValue = null;
                            switch (sbelProp.Mapping.DataType.ToLower())
                            {
                                case "oledbimage":
                                    if (dataColumnValue != null)
                                    {
                                        // A null image leaves the earlier value in place.
                                        sbelProp.Value = (byte[])dataColumnValue;
                                    }
                                    break;
                                // Binary columns are never copied; the property keeps its earlier
                                // value.
                                case "binary":
                                    break;
                                case "boolean":
                                    if (dataColumnValue != null)
                                    {
                                        // True for "true", for the mapping's BooleanTrueValue
                                        // (both compared case-insensitively, with a null setting
                                        // ignored), or for "1". A null column gives false. For
                                        // example, with BooleanTrueValue "Y", the column value "y"
                                        // gives true.
                                        sbelProp.Value = ((dataColumnValue.ToString().ToLower() == "true" || dataColumnValue.ToString().ToLower() == sbelProp.Mapping.Base.BooleanTrueValue?.ToLower()) || (dataColumnValue.ToString() == "1"));
                                    } else
                                        sbelProp.Value = false;
                                    break;
                                default:
                                    // The raw column object is stored without conversion, and it
                                    // is null when the column held DBNull.
                                    sbelProp.Value = dataColumnValue;
                                    break;
                            }
                        } else
                            errors.Add(new Error("Specified DataColumnName '" + dataColumnName + "' not found"));
                    }
                }

            }
        }

        /// <summary>
        /// Binds dataRow to BaseEntity
        /// </summary>
        /// <param name="dataRow">The DataRow as returned by SilverDataLayer</param>
        /// <param name="baseEntity">the BaseEntity</param>
        public void DataRowToBaseEntity(DataRow dataRow, List<BaseEntityProperty> baseEntityProperties, BaseEntityProperties baseSystemProperties, string domain)
        {
            BaseEntityProperty beProp;
            // Each property runs in its own try block, so a failure logs an error and binding goes
            // on with the next property.
            foreach (BaseEntityProperty baseEntityProperty in baseEntityProperties)
            {
                try
                {
                    BaseEntityPropertyMapping bePropertyMapping = baseEntityProperty.Mapping;
                    
                    // The ESERepository branch reads the column named in the ESERepository
                    // mapping. It does not turn DBNull into null, so the default case stores
                    // DBNull itself.
                    if (domain == "ESERepository")
                    {
                        string dataColumnName = bePropertyMapping.Domains.OleDB.DataColumnName;
                        if (dataRow[bePropertyMapping.Domains.ESERepository.DataColumnName] != null)
                        {
                            // Looks the property up again by BaseEntityPropertyName. If several
                            // properties share a name, only the first one receives the value.
                            beProp = baseEntityProperties.Find(p => p.Mapping.BaseEntityPropertyName == bePropertyMapping.BaseEntityPropertyName);
                            beProp.Name = bePropertyMapping.BaseEntityPropertyName;
                            switch (bePropertyMapping.DataType.ToLower())
                            {
                                case "boolean":
                                    // Only "true" or "1" gives true; DBNull's empty string gives
                                    // false.
                                    beProp.Value = (dataRow[bePropertyMapping.Domains.ESERepository.DataColumnName].ToString().ToLower() == "true" || dataRow[bePropertyMapping.Domains.ESERepository.DataColumnName].ToString() == "1");
                                    break;
                                default:
                                    beProp.Value = dataRow[bePropertyMapping.Domains.ESERepository.DataColumnName];
                                    break;
                            }

                        }
                        else
                            errors.Add(new Error("Specified DataColumnName '" + bePropertyMapping.Domains.ESERepository.DataColumnName + "' not found"));
                    }

                    // The domain checks are separate ifs, but a given domain string matches only
                    // one of them.
                    if (domain == "OleDB")
                    {
                        string dataColumnName = bePropertyMapping.Domains.OleDB.DataColumnName;
                        // An OleDB property without a column name is skipped without logging an
                        // error.
                        if (dataColumnName.Length > 0)
                        {
                            var dataColumnValue = dataRow[dataColumnName];
                            if (dataColumnValue != null)
                            {
                                if (Convert.IsDBNull(dataColumnValue))
                                    dataColumnValue = null;
                                baseEntityProperty.Name = bePropertyMapping.BaseEntityPropertyName;
                                switch (bePropertyMapping.DataType.ToLower())
                                {
                                    case "oledbimage":
                                        if (dataColumnValue != null)
                                        {
                                            baseEntityProperty.Value = (byte[])dataColumnValue;
                                        }
                                        break;
                                    case "binary":
                                        break;
                                    case "boolean":
                                        if (dataColumnValue != null)
                                        {
                                            // The tests run in order: the literal true and false
                                            // first, then the configured true value, and "1" only
                                            // when no true value is configured. With
                                            // BooleanTrueValue "J", "j" gives true but "1" gives
                                            // false.
                                            string lowerValue = dataColumnValue.ToString().ToLower();
                                            if (lowerValue == "true")
                                                baseEntityProperty.Value = true;
                                            else
                                            if (lowerValue == "false")
                                                baseEntityProperty.Value = false;
                                            else
                                            if (bePropertyMapping.BooleanTrueValue != null)
                                                baseEntityProperty.Value = (lowerValue == bePropertyMapping.BooleanTrueValue.ToLower());
                                            else
                                                baseEntityProperty.Value = (lowerValue == "1");
                                        } else
                                            baseEntityProperty.Value = false;
                                        break;
                                    default:
                                        baseEntityProperty.Value = dataColumnValue;
                                        break;
                                }
                            } else
                                errors.Add(new Error("Specified DataColumnName '" + dataColumnName + "' not found"));
                        }
                    }


                    // Unlike OleDB, an empty ESE column name is not checked. The row indexer then
                    // throws, and the catch below logs that as an error.
                    if (domain == "ESE")
                    {
                        string dataColumnName = bePropertyMapping.Domains.ESE.DataColumnName;
                        var dataColumnValue = dataRow[dataColumnName];
                        if (dataColumnValue != null)
                        {
                            if (Convert.IsDBNull(dataColumnValue))
                                dataColumnValue = null;
                            beProp = baseEntityProperty;
                            beProp.Name = bePropertyMapping.BaseEntityPropertyName;
                            switch (bePropertyMapping.DataType.ToLower())
                            {
                                case "oledbimage":
                                    if (dataColumnValue != null)
                                    {
                                        // The value is read again from the row; it is the same
                                        // non-null object checked above.
                                        beProp.Value = (byte[])dataRow[dataColumnName];
                                    }
                                    break;
                                case "binary":
                                    break;
                                case "boolean":
                                    if (dataColumnValue != null)
                                    {
                                        // Same rule as the business-entity version: "true", the
                                        // configured true value or "1" gives true, compared
                                        // case-insensitively where text case can differ, and null
                                        // gives false.
                                        beProp.Value = ((dataColumnValue.ToString().ToLower() == "true" || dataColumnValue.ToString().ToLower() == beProp.Mapping.BooleanTrueValue?.ToLower()) || (dataColumnValue.ToString() == "1"));
                                    } else
                                        beProp.Value = false;
                                    break;
                                default:
                                    beProp.Value = dataColumnValue;
                                    break;
                            }
                        }
                        else
                            errors.Add(new Error("Specified DataColumnName '" + dataColumnName + "' not found"));
                    }

                } catch (Exception ex)
                {
                    // Only the exception message is kept; the property name is not part of the
                    // error.
                    errors.Add(new Error("DataBinder.DataRowToBaseEntity error: " + ex.Message));
                }
            }

            // System properties are always read from their ESERepository column, whatever domain
            // was passed. They are stored raw, with no type conversion and no DBNull handling.
            foreach (BaseEntityProperty baseSystemProperty in baseSystemProperties)
            {
                try
                {
                    BaseEntityPropertyMapping bePropertyMapping = baseSystemProperty.Mapping;
                    if (dataRow[bePropertyMapping.Domains.ESERepository.DataColumnName] != null)
                    {
                        // As above, the first property with a matching name receives the value.
                        beProp = baseSystemProperties.Find(p => p.Mapping.BaseEntityPropertyName == bePropertyMapping.BaseEntityPropertyName);
                        beProp.Name = bePropertyMapping.BaseEntityPropertyName;
                        beProp.Value = dataRow[bePropertyMapping.Domains.ESERepository.DataColumnName];
                    }
                    else
                        errors.Add(new Error("Specified DataColumnName '" + bePropertyMapping.Domains.ESERepository.DataColumnName + "' not found for SystemProperty"));

                }
                catch (Exception ex)
                {
                    errors.Add(new Error("DataBinder.DataRowToBaseEntity (SystemProperty) error: " + ex.Message));
                }
            }

            // Runs after both loops so the primary key property already holds its row value when
            // the decryption key is derived.
            DecryptProperties(baseEntityProperties);

        }

        /// <summary>
        /// Only the "OData" domain binds anything. For other domains the properties keep their
        /// values, though decryption still runs.
        /// </summary>
        public void JsonDictionaryToBaseEntity(Dictionary<string, object> dataDictionary, List<BaseEntityProperty> baseEntityProperties, string domain)
        {
            foreach (BaseEntityProperty baseEntityProperty in baseEntityProperties)
            {
                try
                {
                    BaseEntityPropertyMapping bePropertyMapping = baseEntityProperty.Mapping;

                    if (domain == "OData")
                    {
                        // A missing key logs an error and leaves the property's value unchanged.
                        if (dataDictionary.ContainsKey(bePropertyMapping.Domains.OData.PropertyName))
                        {
                            baseEntityProperty.Name = bePropertyMapping.BaseEntityPropertyName;
                            var dataPropertyValue = dataDictionary[bePropertyMapping.Domains.OData.PropertyName];
                            // A present key with a null or DBNull value sets a default only for
                            // float and int. Other types keep their earlier value.
                            if (dataPropertyValue != null && dataPropertyValue != DBNull.Value)
                            {
                                switch (bePropertyMapping.DataType.ToLower())
                                {
                                    // Invalid Base64 makes FromBase64String throw; the catch below
                                    // turns that into an error for this property.
                                    case "oledbimage":
                                        //datacolumnValue is Base64 encoded. Convert it to bytearray.
                                        byte[] data = System.Convert.FromBase64String(dataPropertyValue.ToString());
                                        baseEntityProperty.Value = data;
                                        break;
                                    case "binary":
                                        break;
                                    case "boolean":
                                        // Only "true" in any case, or "1", gives true.
                                        baseEntityProperty.Value = (dataPropertyValue.ToString().ToLower() == "true" || dataPropertyValue.ToString() == "1");
                                        break;
                                    default:
                                        // The value is stored exactly as the dictionary holds it,
                                        // without conversion to the mapped type.
                                        baseEntityProperty.Value = dataPropertyValue;
                                        break;
                                }
                            } else
                            {
                                //apply default value
                                switch (bePropertyMapping.DataType.ToLower())
                                {
                                    case "float":
                                        // The float default is stored as a boxed double 0.0, and
                                        // the int default as a boxed int 0.
                                        baseEntityProperty.Value = 0.0;
                                        break;
                                    case "int":
                                        baseEntityProperty.Value = 0;
                                        break;
                                }
                            }
                        } else
                            errors.Add(new Error("Specified PropertyName '" + bePropertyMapping.Domains.OData.PropertyName + "' not found"));
                    }

                }
                catch (Exception ex)
                {
                    errors.Add(new Error("DataBinder.JsonDictionaryToBaseEntity error: " + ex.Message));
                }
            }

            // Decrypts after all OData values are bound, so the primary key value is available.
            DecryptProperties(baseEntityProperties);

        }


        /// <summary>
        /// Passes the domain as its own subDomain, so "ESE" selects ESE.PropertyName.
        /// </summary>
        public Dictionary<string, object> BaseEntityPropertiesToDictionary(BaseEntityProperties baseEntityProperties, string domain)
        {
            return BaseEntityPropertiesToDictionary(baseEntityProperties, domain, domain);
        }

        /// <summary>
        /// Binds BuisinessProperty.Values to a dictionary with keys as specified in the eg OData.PropertyName config setting.
        /// </summary>
        /// <param name="businessProperties"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        public Dictionary<string, object> BaseEntityPropertiesToDictionary(BaseEntityProperties baseEntityProperties, string domain, string subDomain)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            //_Domains_ reflects keys available for each BaseEntityProperty
            DomainField domainField = null;
            // Chooses which mapping field names each dictionary entry. For "ESE" with a subDomain
            // other than "ESE" or "OleDB", no selector is set, and an empty dictionary is returned
            // without an error. Unsupported domains log an error and also return an empty
            // dictionary.
            switch (domain)
            {
                case "ESE":
                    if (subDomain == "ESE")
                        domainField = (BaseEntityProperty property) =>
                        {
                            return property.Mapping.Domains.ESE.PropertyName;
                        };
                    else
                    if (subDomain == "OleDB")
                        domainField = (BaseEntityProperty property) =>
                        {
                            // The ESE domain with the OleDB subdomain uses the ESE mapping's
                            // column name, not the OleDB one.
                            return property.Mapping.Domains.ESE.DataColumnName;
                        };
                    break;

                case "OData":
                    domainField = (BaseEntityProperty property) =>
                    {
                        return property.Mapping.Domains.OData.PropertyName;
                    };
                    break;

                case "OleDB":
                    domainField = (BaseEntityProperty property) =>
                    {
                        return property.Mapping.Domains.OleDB.DataColumnName;
                    };
                    break;

                default:
                    errors.Add(new Error(String.Format("DataBinder.BaseEntityPropertiesToDictionary: Domain [{0}] not supported", domain)));
                    break;
            }

            if (domainField != null)
            {
                foreach (BaseEntityProperty property in baseEntityProperties)
                {
                    string propName = domainField(property);
                    // Properties with an empty name are left out. Two properties with the same
                    // name make Dictionary.Add throw, and nothing in this method catches that.
                    if (propName.Length > 0)
                        properties.Add(propName, property.Value);
                }
            }

            return properties;
        }

        /// <summary>
        /// Returns the live list, so callers see errors from every earlier call on this instance.
        /// </summary>
        public Errors Errors
        {
            get { return errors; }
        }

        private string GenerateKey(string seed)
        {
            return GenerateKey(seed, 1);
        }

        /// <summary>
        /// One hashing round per call from DecryptProperties. The key must come out the same as the
        /// converter's for a value to decrypt back to what was encrypted.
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

        /// <summary>
        /// Only string-typed properties with UseEncryption are decrypted, each replaced in place.
        /// If no primary key property exists, or its value is null, they keep their stored text.
        /// </summary>
        private void DecryptProperties(List<BaseEntityProperty> baseEntityProperties)
        {
            List<BaseEntityProperty> stringPropertiesFound = baseEntityProperties.FindAll(p => p.Mapping.DataType.ToLower() == "string" && p.Mapping.InputControl.UseEncryption == true);
            if (stringPropertiesFound.Count > 0)
            {
                // Here only a null key value stops decryption, while the converter also needs a
                // non-empty string before it encrypts.
                BaseEntityProperty beProperty = baseEntityProperties.Find(p => p.Mapping.PrimaryKey == true);
                if (beProperty != null && beProperty.Value != null)
                {
                    // One Decryptor is built per call, from the primary key's string form, and
                    // serves every matching property.
                    IDecryptor decryptor = new Decryptor(GenerateKey(beProperty.ValueToString));
                    foreach (BaseEntityProperty beProp in stringPropertiesFound)
                        beProp.Value = decryptor.Decrypt(beProp.ValueToString);
                }

            }
        }


        //Corresponding delegate to the domainField method
        private delegate string DomainField(BaseEntityProperty property);

    }
}
