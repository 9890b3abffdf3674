/*
 * Builds XML request messages for create, retrieve and update operations on entities, posts them
 * over HTTP to a repository service, and maps the XML reply back onto entity objects or a success
 * flag. Each operation follows the same path: a private builder makes the request skeleton, the
 * operation fills in entity attributes and properties, the text is posted, and the reply is parsed
 * by GetESCRepositoryResponseDocument. Server-reported errors and local exceptions are added to a
 * shared Errors collection rather than thrown. A separate lookup method resolves a single display
 * value by querying an OleDB data source directly. Configuration must be assigned before any
 * operation, because every request reads its Domains settings.
 */
namespace Silver.BusinessEntities
{
    using System;
    using System.Data;
    using System.Xml;
    using System.Xml.Serialization;
    using Silver;
    using Silver.Configuration;
    using Silver.Core;
    using Silver.Rules;
    using Silver.Rules.Interfaces;
    using Silver.Security.Interfaces;

    /// <summary>
    /// Implements ISilverBusinessObject against a remote repository service. Instances are
    /// binary-serializable, but the fields marked NonSerialized come back null after
    /// deserialization and must be set again.
    /// </summary>
    [Serializable()]
    public class SilverESCRepositoryBusinessObject : ISilverBusinessObject
    {
        /// <summary>
        /// Holds the business object's name, filled either through Name or, as a side effect,
        /// whenever Configuration is assigned.
        /// </summary>
        private string name;

        //This parameter makes it possible that multiple SilverESCRepository servers can updated by different business rules.
        private string configurationServiceAddress;

        /// <summary>
        /// Shared by every operation on this instance. The class only appends to it and never
        /// clears it, so messages from earlier calls remain until a caller clears them.
        /// </summary>
        protected Errors errors = new Errors();

        /// <summary>
        /// Create and Update each declare a local variable of the same name, which hides this field
        /// inside those methods, so their results are returned rather than stored here.
        /// </summary>
        protected bool success;

        /// <summary>
        /// Stored for callers through SecurityProperties; none of the operations in this class read
        /// it.
        /// </summary>
        private BusinessEntityProperties securityProperties;
        /// <summary>
        /// Stored for callers through UserAccessTokenProvider; none of the operations in this class
        /// read it.
        /// </summary>
        private Silver.Security.Interfaces.IUserAccessTokenProvider userAccessTokenProvider;

        /// <summary>
        /// Excluded from binary serialization, so it is null after deserialization, and Create,
        /// Retrieve and Update would then fail when they read configuration.Domains.
        /// </summary>
        [NonSerialized()]
        protected BusinessObjectConfiguration configuration;

        /// <summary>
        /// Leaves configuration and mapper null; Configuration must be assigned before calling
        /// Create, Retrieve or Update.
        /// </summary>
        public SilverESCRepositoryBusinessObject()
        {
            return;
        }

        /// <summary>
        /// Created only by the configuration constructor, and not serialized, so it is null on any
        /// instance built another way.
        /// </summary>
        [NonSerialized()]
        private DataBinder mapper;

        public SilverESCRepositoryBusinessObject(BusinessObjectConfiguration config)
        {
            mapper = new DataBinder();
            // Going through the property rather than the field also copies config.Name into name;
            // a null config throws there.
            this.Configuration = config;
        }

        //==========================================================================
        //CREATE
        //==========================================================================
        public bool Create(IBaseEntity baseEntity, IBusinessEntity businessEntity)
        {
            // Starts false so that every path other than an executionResult of "true" reports
            // failure.
            bool success = false;

            Uri ESCRepositoryServerEndpointAddress;
            // The skeleton already has the Request element, the empty BaseEntities element and the
            // two empty Request attributes that are filled below.
            System.Xml.XmlDocument eseDocument = NewRequestBaseEntityCreateMessage();

            XmlNode ndeBaseEntity;
            System.Xml.XmlNode crudNode;

            //baseEntity update
            //=================
            System.Xml.XmlNode ndeBaseEntityElement;
            System.Xml.XmlNode ndeBaseEntityProperty;
            System.Xml.XmlAttribute attBaseEntity;
            System.Xml.XmlAttribute attDomain;
            System.Xml.XmlAttribute attVersion;
            System.Xml.XmlAttribute attName;
            System.Xml.XmlAttribute attValue;
            System.Xml.XmlAttribute attOperator;

            // The endpoint comes from the entity's own configuration, not from this object's
            // configuration. A malformed address throws here, before the try block, so the
            // exception reaches the caller instead of Errors.
            ESCRepositoryServerEndpointAddress = new Uri(baseEntity.Configuration.BaseEntity.Domains.ESCRepository.ServiceAddress);

            ndeBaseEntity = eseDocument.CreateElement("BaseEntity");
            // The XPath is relative to the root element, so it finds
            // SilverEntityServerMessage/Request/BaseEntities, which the builder created.
            eseDocument.DocumentElement.SelectSingleNode("Request/BaseEntities").AppendChild(ndeBaseEntity);

            crudNode = eseDocument.CreateElement("Create");
            ndeBaseEntity.AppendChild(crudNode);

            // The three attributes are created empty and appended first; their values are set by
            // name further down.
            attBaseEntity = eseDocument.CreateAttribute("name");
            attDomain = eseDocument.CreateAttribute("domain");
            attVersion = eseDocument.CreateAttribute("version");

            ndeBaseEntity.Attributes.Append(attBaseEntity);
            ndeBaseEntity.Attributes.Append(attDomain);
            ndeBaseEntity.Attributes.Append(attVersion);

            //Configuration (can overrule ESCRepository actions a the business rule level)
            eseDocument.DocumentElement.SelectSingleNode("Request").Attributes["silverConfigurationServerAddress"].Value = configuration.Domains.ESCRepository.SilverConfigurationServerAddress;
            eseDocument.DocumentElement.SelectSingleNode("Request").Attributes["silverBusinessControllerConfigurationFileName"].Value = configuration.Domains.ESCRepository.SilverBusinessControllerConfigurationFileName;

            // Identifies the target entity to the server by name, domain and version from the
            // entity configuration.
            ndeBaseEntity.Attributes["name"].Value = baseEntity.Configuration.BaseEntity.Name;
            ndeBaseEntity.Attributes["domain"].Value = baseEntity.Configuration.BaseEntity.Domain;
            ndeBaseEntity.Attributes["version"].Value = baseEntity.Configuration.BaseEntity.Version;

            // One Properties element under the Create element collects all property values sent to
            // the server.
            ndeBaseEntityElement = eseDocument.CreateElement("Properties");
            crudNode.AppendChild(ndeBaseEntityElement);

            //====================================================================================
            //Execute the action on the ESCRepository server, to which the service address points!
            //====================================================================================
            foreach (BaseEntityProperty property in baseEntity.Properties)
            {
                // Properties whose Value is null are left out entirely, so the server receives
                // only properties that have been set; empty strings are still sent.
                if (property.Value != null)
                {
                    ndeBaseEntityProperty = eseDocument.CreateElement("Property");
                    ndeBaseEntityElement.AppendChild(ndeBaseEntityProperty);

                    attName = eseDocument.CreateAttribute("name");
                    attName.Value = property.Name;

                    attValue = eseDocument.CreateAttribute("value");
                    // The value is written exactly as ValueToString gives it, guid-typed
                    // properties included.
                    attValue.Value = property.ValueToString;

                    attOperator = eseDocument.CreateAttribute("operator");
                    // Every property is sent with the operator EQ.
                    attOperator.Value = "EQ";

                    ndeBaseEntityProperty.Attributes.Append(attName);
                    ndeBaseEntityProperty.Attributes.Append(attValue);
                    ndeBaseEntityProperty.Attributes.Append(attOperator);
                }
            }

            var httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(ESCRepositoryServerEndpointAddress);
            httpWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; .NET CLR 3.5.30727;) chromeframe/6.0.472.41";
            httpWebRequest.Method = "POST";
            // Lets the request answer authentication challenges with the Windows credentials of
            // the process identity.
            httpWebRequest.UseDefaultCredentials = true;

            string requestString = eseDocument.OuterXml.ToString();

            // ContentLength must be the UTF-8 byte count, not the character count. For example, a
            // body containing one "é" among 100 ASCII characters is 101 characters long but 102
            // bytes.
            httpWebRequest.ContentLength = System.Text.Encoding.UTF8.GetByteCount(requestString);
            httpWebRequest.ContentType = "text/xml";

            // A StreamWriter over a stream defaults to UTF-8 without a byte order mark, so the
            // bytes written match the length set above. Closing the writer flushes it and ends the
            // request body, which must happen before GetResponse is called.
            var requestWriter = new System.IO.StreamWriter(httpWebRequest.GetRequestStream());
            requestWriter.Write(eseDocument.OuterXml.ToString());
            requestWriter.Close();

            // Only receiving and parsing the reply is inside this try; building and writing the
            // request happen earlier, and their exceptions propagate to the caller.
            try
            {
                // An HTTP error status or a connection failure makes GetResponse throw a
                // WebException, which the catch below turns into an entry in Errors.
                System.Net.WebResponse resp = httpWebRequest.GetResponse();
                System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream());
                string receivedFromESCRepository = sr.ReadToEnd();

                resp.Close();

                // An empty or malformed reply makes LoadXml throw an XmlException, which is also
                // caught below.
                System.Xml.XmlDocument eseWcfDocument = this.GetESCRepositoryResponseDocument(receivedFromESCRepository);

                // Server-reported errors are Error elements under an Errors element directly
                // beneath the reply's root element.
                System.Xml.XmlNodeList errorNodes = eseWcfDocument.DocumentElement.SelectNodes("Errors/Error");

                // Any server error leaves success false and skips reading the Response element.
                if (errorNodes.Count > 0)
                {
                    //Let's go out an inspect all the errors.
                    foreach (XmlNode errorNode in errorNodes)
                    {
                        this.Errors.Add(new Error(errorNode.InnerText));
                    }
                }
                else
                {
                    XmlNode responseNode = eseWcfDocument.DocumentElement.SelectSingleNode("Response");

                    if (responseNode != null)
                    {
                        XmlNode baseEntityNode = responseNode.SelectSingleNode("BaseEntity");
                        if (baseEntityNode != null)
                        {
                            // If the BaseEntity element has no Create child, the next line throws
                            // a NullReferenceException, which the catch reports with the method
                            // prefix.
                            XmlNode createNode = baseEntityNode.SelectSingleNode("Create");

                            // The comparison is case-insensitive, so "True" and "TRUE" also count
                            // as success; any other value, including an empty one, is recorded as
                            // a failure.
                            if (createNode.Attributes["executionResult"].Value.ToLower() == "true")
                            {
                                success = true;
                            }
                            else
                            {
                                success = false;

                                this.Errors.Add(new Error("Execution failed for method Create"));
                            }
                        }
                        else
                        {
                            this.Errors.Add(new Error("Response message does not contain a BaseEntity node"));
                        }

                    }
                    else
                    {
                        this.Errors.Add(new Error("No Response-node in eseDocument"));
                    }

                }

            }
            catch (Exception ex)
            {
                // The prefix records which operation failed, because all operations write to the
                // same Errors collection.
                this.Errors.Add(new Error("SilverESCRepositoryBusinessObject.Create: " + ex.Message));
            }

            // Returns true only when the server reported no errors and set executionResult to true
            // on the Create element.
            return success;
        }


        //==========================================================================
        //RETRIEVE
        //==========================================================================
        public IBaseEntity Retrieve(IBaseEntity searchEntity,
                                    IBusinessEntity businessEntity,
                                    BaseEntityProperties parameters,
                                     bool includeLookUpValues)
        {
            //------------------------------
            BaseEntity baseEntity = null;

            // Sends the search entity's non-null properties to the server as EQ criteria and
            // copies the returned property values into a new entity built from the same
            // configuration. The businessEntity, parameters and includeLookUpValues arguments are
            // not read.
            System.Xml.XmlDocument eseDocument = NewRequestBaseEntityRetrieveMessage();

            System.Xml.XmlNode ndeBaseEntity;
            System.Xml.XmlNode crudNode;

            //baseEntity update
            //=================
            System.Xml.XmlNode ndeBaseEntityElement;
            System.Xml.XmlNode ndeBaseEntityProperty;
            System.Xml.XmlAttribute attBaseEntity;
            System.Xml.XmlAttribute attDomain;
            System.Xml.XmlAttribute attVersion;
            System.Xml.XmlAttribute attName;
            System.Xml.XmlAttribute attValue;
            System.Xml.XmlAttribute attOperator;


            //===========================================================
            // Message to ESEWcf Service
            //===========================================================
            ndeBaseEntity = eseDocument.CreateElement("BaseEntity");
            eseDocument.DocumentElement.SelectSingleNode("Request/BaseEntities").AppendChild(ndeBaseEntity);

            crudNode = eseDocument.CreateElement("Retrieve");
            ndeBaseEntity.AppendChild(crudNode);

            attBaseEntity = eseDocument.CreateAttribute("name");
            attDomain = eseDocument.CreateAttribute("domain");
            attVersion = eseDocument.CreateAttribute("version");

            ndeBaseEntity.Attributes.Append(attBaseEntity);
            ndeBaseEntity.Attributes.Append(attDomain);
            ndeBaseEntity.Attributes.Append(attVersion);

            //Configuration (can overrule ESCRepository actions a the business rule level)
            eseDocument.DocumentElement.SelectSingleNode("Request").Attributes["silverConfigurationServerAddress"].Value = configuration.Domains.ESCRepository.SilverConfigurationServerAddress;
            eseDocument.DocumentElement.SelectSingleNode("Request").Attributes["silverBusinessControllerConfigurationFileName"].Value = configuration.Domains.ESCRepository.SilverBusinessControllerConfigurationFileName;


            // The entity name, domain and version come from the search entity's configuration, as
            // does the endpoint below.
            ndeBaseEntity.Attributes["name"].Value = searchEntity.Configuration.BaseEntity.Name;
            ndeBaseEntity.Attributes["domain"].Value = searchEntity.Configuration.BaseEntity.Domain;
            ndeBaseEntity.Attributes["version"].Value = searchEntity.Configuration.BaseEntity.Version;

            ndeBaseEntityElement = eseDocument.CreateElement("Properties");
            crudNode.AppendChild(ndeBaseEntityElement);

            //====================================================================================
            //Execute the action on the ESCRepository server, to which the service address points!
            //====================================================================================
            foreach (BaseEntityProperty nativeSearchProperty in searchEntity.Properties)
            {
                // Only properties that have a value become search criteria; a search entity whose
                // properties are all null sends an empty Properties element.
                if (nativeSearchProperty.Value != null)
                {
                    ndeBaseEntityProperty = eseDocument.CreateElement("Property");
                    ndeBaseEntityElement.AppendChild(ndeBaseEntityProperty);

                    attName = eseDocument.CreateAttribute("name");
                    attName.Value = nativeSearchProperty.Name;

                    attValue = eseDocument.CreateAttribute("value");
                    // Guid-typed criteria are wrapped in braces for the server; for example, a
                    // ValueToString of "abc" is sent as "{abc}". The reply handling below removes
                    // the braces again.
                    if (nativeSearchProperty.Mapping.DataType == "guid")
                    {
                        attValue.Value = "{" + nativeSearchProperty.ValueToString + "}";
                    }
                    else
                    {
                        attValue.Value = nativeSearchProperty.ValueToString;
                    }

                    attOperator = eseDocument.CreateAttribute("operator");
                    attOperator.Value = "EQ";

                    ndeBaseEntityProperty.Attributes.Append(attName);
                    ndeBaseEntityProperty.Attributes.Append(attValue);
                    ndeBaseEntityProperty.Attributes.Append(attOperator);
                }
            }

            // A malformed service address throws here, outside the try block, and reaches the
            // caller.
            var endpointInstance = new Uri(searchEntity.Configuration.BaseEntity.Domains.ESCRepository.ServiceAddress);

            var httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(endpointInstance);

            httpWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; .NET CLR 3.5.30727;)";
            httpWebRequest.Method = "POST";
            httpWebRequest.UseDefaultCredentials = true;

            string requestString = eseDocument.OuterXml.ToString();
            // The length is counted in UTF-8 bytes to match what the default StreamWriter writes
            // below.
            httpWebRequest.ContentLength = System.Text.Encoding.UTF8.GetByteCount(requestString);
            httpWebRequest.ContentType = "text/xml";

            // The writer must be closed, which completes the body, before GetResponse is called.
            var requestWriter = new System.IO.StreamWriter(httpWebRequest.GetRequestStream());
            requestWriter.Write(eseDocument.OuterXml.ToString());
            requestWriter.Close();



            //Instantiate a return baseEntity
            baseEntity = new BaseEntity(searchEntity.Configuration);

            try
            {
                //We fetch everything into this silverresult doc
                System.Xml.XmlDocument eseWcfDocument;

                {
                    // An HTTP error status makes this throw a WebException, which the outer catch
                    // records.
                    System.Net.WebResponse resp = httpWebRequest.GetResponse();
                    System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream());
                    string receivedFromESCRepository = sr.ReadToEnd();

                    resp.Close();

                    // Malformed or empty reply text makes LoadXml throw, which the outer catch
                    // records with the Retrieve prefix.
                    eseWcfDocument = this.GetESCRepositoryResponseDocument(receivedFromESCRepository);
                }


                //Inspect for any errors
                System.Xml.XmlNodeList errorNodes = eseWcfDocument.DocumentElement.SelectNodes("Errors/Error");

                //Let's go out and inspect all the errors.
                foreach (System.Xml.XmlNode errorNode in errorNodes)
                {
                    // Every server-reported error is copied into Errors before the decision below
                    // to stop reading the reply.
                    this.Errors.Add(new Error(errorNode.InnerText));
                }


                //Only continue if no errors so far ...
                if (errorNodes.Count == 0)
                {
                    // Reached only when the server reported no errors.
                    System.Xml.XmlNode responseNode = eseWcfDocument.DocumentElement.SelectSingleNode("Response");

                    if (responseNode != null)
                    {

                        // This inner catch gives failures while reading the reply their own
                        // message, separate from transport and parsing failures caught by the
                        // outer block.
                        try
                        {
                            System.Xml.XmlNode baseEntityNode = responseNode.SelectSingleNode("BaseEntity");

                            if (baseEntityNode != null)
                            {
                                System.Xml.XmlNode retrieveNode = baseEntityNode.SelectSingleNode("Retrieve");

                                // A missing Retrieve element or executionResult attribute throws a
                                // NullReferenceException here, which the inner catch records.
                                if (retrieveNode.Attributes["executionResult"].Value.ToLower() == "true")
                                {
                                    // The path is taken from the root element again rather than
                                    // from retrieveNode, so it reads properties under the first
                                    // matching Response/BaseEntity/Retrieve path in the document.
                                    System.Xml.XmlNodeList responseProperties = eseWcfDocument.DocumentElement.SelectNodes("Response/BaseEntity/Retrieve/Properties/Property");

                                    //Process the properties of the businessmessage
                                    if (responseProperties != null)
                                    {
                                        // Properties are applied in reply order; a property named
                                        // twice in the reply ends up with the later value.
                                        foreach (System.Xml.XmlNode nodProperty in responseProperties)
                                        {
                                            // Names are matched exactly and case-sensitively
                                            // against the new entity's properties. A reply
                                            // property without a name attribute throws, which
                                            // stops the loop through the inner catch.
                                            BaseEntityProperty property = baseEntity.Properties.Find(p => p.Name == nodProperty.Attributes["name"].Value);

                                            if (property != null)
                                            {
                                                //Retrieve the property
                                                if (property.Mapping.DataType == "datetime")
                                                {
                                                    // An empty datetime value leaves the property
                                                    // unchanged. A non-empty one is parsed with the
                                                    // current culture, and a parse failure throws into
                                                    // the inner catch, so the remaining properties are
                                                    // not applied.
                                                    if (nodProperty.Attributes["value"].Value.Length > 0)
                                                    {
                                                        property.Value = DateTime.Parse(nodProperty.Attributes["value"].Value);
                                                    }
                                                }
                                                else
                                                {
                                                    // Every type other than datetime receives the raw
                                                    // attribute text.
                                                    property.Value = nodProperty.Attributes["value"].Value;
                                                }

                                                if (property.Mapping.DataType == "guid")
                                                {
                                                    // Overwrites the raw text stored above with the
                                                    // braces removed; for example, a reply value of
                                                    // "{abc}" becomes "abc".
                                                    property.Value = nodProperty.Attributes["value"].Value.Replace("{", "").Replace("}", "");
                                                }

                                                // The label text is replaced only when the reply
                                                // carries termedLabelText and the property has a
                                                // label control to receive it.
                                                if (nodProperty.Attributes["termedLabelText"] != null && property.Mapping.LabelControl != null)
                                                {
                                                    property.Mapping.LabelControl.LabelText = nodProperty.Attributes["termedLabelText"].Value;
                                                }

                                                //LabelControl.LookUp
                                                if (property.Mapping.LabelControl != null)
                                                {
                                                    if (property.Mapping.LabelControl.LookUp != null)
                                                    {
                                                        // For OleDB lookups, the property's data type is
                                                        // copied to the lookup as the key type, which
                                                        // SingleValueLookUpRetrieve later uses to type its
                                                        // key condition. Other lookup domains take the
                                                        // display value from the reply instead.
                                                        if (property.Mapping.LabelControl.LookUp.Domain == "OleDB")
                                                        {
                                                            property.Mapping.LabelControl.LookUp.Domains.OleDB.DataKeyDataType = property.Mapping.DataType;
                                                        }
                                                        else
                                                        {
                                                            // If the reply property has no lookUpValue
                                                            // attribute, this throws a NullReferenceException,
                                                            // which the inner catch records and which ends the
                                                            // property loop.
                                                            property.LookUpValue = nodProperty.Attributes["lookUpValue"].Value;
                                                        }
                                                    }
                                                }

                                                //InputControl.LookUp
                                                if (property.Mapping.InputControl != null)
                                                {
                                                    if (property.Mapping.InputControl.LookUp != null)
                                                    {
                                                        // Mirrors the label-control branch above; because
                                                        // both branches read the same lookUpValue attribute,
                                                        // a property with both controls ends up with the
                                                        // same LookUpValue.
                                                        if (property.Mapping.InputControl.LookUp.Domain == "OleDB")
                                                        {
                                                            property.Mapping.InputControl.LookUp.Domains.OleDB.DataKeyDataType = property.Mapping.DataType;
                                                        }
                                                        else
                                                        {
                                                            property.LookUpValue = nodProperty.Attributes["lookUpValue"].Value;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // An unknown property is recorded and skipped, and
                                                // the loop continues with the next one.
                                                this.Errors.Add(new Error("Property [" + nodProperty.Attributes["name"].Value +
                                                                     "] not found in BaseEntity [" + baseEntity.Configuration.Name + "]"));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A non-true executionResult leaves the new entity with
                                    // whatever values it was constructed with.
                                    this.Errors.Add(new Error("Execution failed for method Retrieve"));
                                }
                            }
                            else
                            {
                                this.Errors.Add(new Error("Response message does not contain a BaseEntity node"));
                            }

                        }
                        catch(Exception ex)
                        {
                            // Properties applied before the failure keep their new values in the
                            // returned entity.
                            this.Errors.Add(new Error("Error during EntityServer response handling: " + ex.Message));
                        }

                    }
                    else
                    {
                        this.Errors.Add(new Error("No Response-node in eseDocument"));
                    }
                }

            }
            catch (Exception ex)
            {
                // Records failures in receiving or parsing the reply; the entity created earlier
                // is still returned.
                this.Errors.Add(new Error("SilverESCRepositoryBusinessObject.Retrieve: " + ex.Message));
            }


            // Callers need to check Errors, because a returned entity does not show whether the
            // retrieve succeeded.
            return baseEntity;
        }


        //==========================================================================
        //LookUpRetrieve
        //==========================================================================
        public string SingleValueLookUpRetrieve(BaseEntityPropertyLookUp lookUp)
        {
            // This empty string is returned when the key is empty, the domain is not OleDB, the
            // query does not return exactly one row, or the query fails.
            string LookUpValue = "";

            // With no key value there is nothing to look up, so no query is run.
            if (lookUp.FieldValueToString.Length == 0)
            {
                return LookUpValue;
            }

            // Only OleDB lookups are resolved here; any other domain returns the empty string
            // without doing anything.
            if (lookUp.Configuration.Domain == "OleDB")
            {
                //Create the sql query
                SilverQueryBuilder queryBuilder = new SilverQueryBuilder("MSSQLSERVER");

                // Table and column names are bracket-quoted and fully qualified; for example,
                // table Customers with key column Id becomes [Customers].[Id]. The key column is
                // selected first and the display column second.
                queryBuilder.AppendSelect("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + lookUp.Configuration.Domains.OleDB.DataKeyColumnName + "]");
                queryBuilder.AppendSelect("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + lookUp.Configuration.Domains.OleDB.DisplayDataColumnName + "]");


                //============================
                //Select Query Extensions
                //============================
                if (lookUp.Configuration.Domains.OleDB.QueryExtensions != null)
                {
                    // A non-null QueryExtensions is expected to have non-null Select, Where and
                    // OrderBy collections, because each is enumerated without a further check.
                    // Each extra select field is qualified with the lookup table.
                    foreach (LookUpQueryExtensionsSelectAppend Item in lookUp.Configuration.Domains.OleDB.QueryExtensions.Select.Appends)
                    {
                        queryBuilder.AppendSelect("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + Item.FieldName + "]");
                    }
                }

                //============================
                //From Query Extensions
                //============================
                queryBuilder.AppendFrom("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "]");


                //============================
                //Where Query Extensions
                //============================
                queryBuilder.AppendWhere("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + lookUp.Configuration.Domains.OleDB.DataKeyColumnName + "]",
                                            lookUp.Configuration.Domains.OleDB.DataKeyDataType,
                                            lookUp.FieldValue,
                                            "EQ");

                // The key condition above is always applied; the extension conditions below narrow
                // it further.
                if (lookUp.Configuration.Domains.OleDB.QueryExtensions != null)
                {

                    foreach (LookUpQueryExtensionsWhereAppend Item in lookUp.Configuration.Domains.OleDB.QueryExtensions.Where.Appends)
                    {
                        // Extension conditions whose value is empty or only whitespace are
                        // skipped, so an unset filter adds no condition.
                        if (Item.FieldValue.Trim().Length > 0)
                        queryBuilder.AppendWhere("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + Item.FieldName + "]",
                                                    Item.DataType,
                                                    Item.FieldValue,
                                                    Item.Operator);
                    }
                }


                //============================
                //Order By Query Extensions
                //============================
                if (lookUp.Configuration.Domains.OleDB.QueryExtensions != null)
                {
                    // Extra order-by fields are applied ascending, in the order they appear in the
                    // configuration.
                    foreach (LookUpQueryExtensionsOrderByAppend Item in lookUp.Configuration.Domains.OleDB.QueryExtensions.OrderBy.Appends)
                    {
                        queryBuilder.AppendOrderBy("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + Item.FieldName + "]", "ASC");
                    }
                }


                try
                {
                    // The connection string comes from the lookup's OleDB configuration, so each
                    // lookup can query a different data source.
                    System.Data.OleDb.OleDbConnection oleDBConnection = new System.Data.OleDb.OleDbConnection(lookUp.Configuration.Domains.OleDB.ConnectionString);

                    System.Data.OleDb.OleDbCommand oleDBCommand = new System.Data.OleDb.OleDbCommand(queryBuilder.SQL, oleDBConnection);
                    // The connection is opened explicitly here; Fill leaves a connection that is
                    // already open as it found it, so it is closed by hand after filling.
                    oleDBCommand.Connection.Open();

                    System.Data.OleDb.OleDbDataAdapter oleDBDataAdapter = new System.Data.OleDb.OleDbDataAdapter(oleDBCommand);

                    System.Data.DataSet oleDBDataSet = new DataSet();
                    // Fill puts the query result in Tables[0].
                    oleDBDataAdapter.Fill(oleDBDataSet);

                    oleDBConnection.Close();

                    // Only a single unambiguous match is used; no rows or several rows leave the
                    // result empty.
                    if (oleDBDataSet.Tables[0].Rows.Count == 1)
                    {
                        // The display value is read by column name, so DisplayDataColumnName must
                        // match a column returned by the query. A DBNull value converts to an
                        // empty string.
                        LookUpValue = oleDBDataSet.Tables[0].Rows[0][lookUp.Configuration.Domains.OleDB.DisplayDataColumnName].ToString();
                    }
                }
                catch (Exception ex)
                {
                    // Connection and query failures are recorded, and the empty string is
                    // returned.
                    this.Errors.Add(new Error("SilverESCRepositoryBusinessObject.SingleValueLookUpRetrieve: " + ex.Message));
                }
            }

            return LookUpValue;
        }

        //==========================================================================
        //REMOTE RETRIEVE WITH MODULE MASTER
        //==========================================================================
        public IBaseEntity Retrieve(IBusinessEntity masterEntity)
        {
            // Takes the first base entity flagged as main; if none is flagged, Find returns null,
            // and that null is passed on as the search entity.
            IBaseEntity masterBaseEntity = masterEntity.BaseEntities.Find(p => p.BehaviourIsMain == true);

            // The three extra arguments are not read by the four-argument Retrieve, so passing
            // null and true has no effect there.
            return this.Retrieve(masterBaseEntity, null, null, true);
        }

        //==========================================================================
        //DELETE
        //==========================================================================
        public bool Delete(IBaseEntity searchEntity)
        {
            return false;
        }


        //==========================================================================
        //COUNT
        //==========================================================================
        public int Count(IBaseEntity searchEntity)
        {
            throw new NotImplementedException("Count is not yet implemented for SilverESCRepositoryBusinessObject");
        }

        //==========================================================================
        //UPDATE
        //==========================================================================
        public bool Update(IBaseEntity baseEntity, IBusinessEntity businessEntity, bool allowSignatureAlteration)
        {
            //============================
            bool success = false;
            //============================

            Uri ESCRepositoryServerEndpointAddress;

            System.Xml.XmlDocument eseDocument = NewRequestBaseEntityUpdateMessage();

            System.Xml.XmlNode ndeBaseEntity;
            System.Xml.XmlNode crudNode;

            //baseEntity update
            //=================
            System.Xml.XmlNode ndeBaseEntityElement;
            System.Xml.XmlNode ndeBaseEntityProperty;
            System.Xml.XmlAttribute attBaseEntity;
            System.Xml.XmlAttribute attDomain;
            System.Xml.XmlAttribute attVersion;
            System.Xml.XmlAttribute attName;
            System.Xml.XmlAttribute attValue;
            System.Xml.XmlAttribute attOperator;


            ESCRepositoryServerEndpointAddress = new Uri(baseEntity.Configuration.BaseEntity.Domains.ESCRepository.ServiceAddress);

            ndeBaseEntity = eseDocument.CreateElement("BaseEntity");
            eseDocument.DocumentElement.SelectSingleNode("Request/BaseEntities").AppendChild(ndeBaseEntity);

            crudNode = eseDocument.CreateElement("Update");
            ndeBaseEntity.AppendChild(crudNode);

            attBaseEntity = eseDocument.CreateAttribute("name");
            attDomain = eseDocument.CreateAttribute("domain");
            attVersion = eseDocument.CreateAttribute("version");

            ndeBaseEntity.Attributes.Append(attBaseEntity);
            ndeBaseEntity.Attributes.Append(attDomain);
            ndeBaseEntity.Attributes.Append(attVersion);

            //Configuration (can overrule ESCRepository actions a the business rule level)
            eseDocument.DocumentElement.SelectSingleNode("Request").Attributes["silverConfigurationServerAddress"].Value = configuration.Domains.ESCRepository.SilverConfigurationServerAddress;
            eseDocument.DocumentElement.SelectSingleNode("Request").Attributes["silverBusinessControllerConfigurationFileName"].Value = configuration.Domains.ESCRepository.SilverBusinessControllerConfigurationFileName;

            ndeBaseEntity.Attributes["name"].Value = baseEntity.Configuration.BaseEntity.Name;
            ndeBaseEntity.Attributes["domain"].Value = baseEntity.Configuration.BaseEntity.Domain;
            ndeBaseEntity.Attributes["version"].Value = baseEntity.Configuration.BaseEntity.Version;

            ndeBaseEntityElement = eseDocument.CreateElement("Properties");
            crudNode.AppendChild(ndeBaseEntityElement);

            //====================================================================================
            //Execute the action on the ESCRepository server, to which the service address points!
            //====================================================================================
            foreach (BaseEntityProperty property in baseEntity.Properties)
            {
                if (property.Value != null)
                {
                    ndeBaseEntityProperty = eseDocument.CreateElement("Property");
                    ndeBaseEntityElement.AppendChild(ndeBaseEntityProperty);

                    attName = eseDocument.CreateAttribute("name");
                    attName.Value = property.Name;

                    attValue = eseDocument.CreateAttribute("value");
                    if (property.Mapping.DataType == "guid")
                    {
                        if (property.ValueToString.Length > 0) attValue.Value = "{" + property.ValueToString + "}";
                    }
                    else
                    {
                        attValue.Value = property.ValueToString;
                    }

                    attOperator = eseDocument.CreateAttribute("operator");
                    attOperator.Value = "EQ";

                    ndeBaseEntityProperty.Attributes.Append(attName);
                    ndeBaseEntityProperty.Attributes.Append(attValue);
                    ndeBaseEntityProperty.Attributes.Append(attOperator);
                }
            }

            var httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(ESCRepositoryServerEndpointAddress);
            httpWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; .NET CLR 3.5.30727;) chromeframe/6.0.472.41";
            httpWebRequest.Method = "POST";
            httpWebRequest.UseDefaultCredentials = true;

            string requestString = eseDocument.OuterXml.ToString();

            httpWebRequest.ContentLength = System.Text.Encoding.UTF8.GetByteCount(requestString);
            httpWebRequest.ContentType = "text/xml";

            var requestWriter = new System.IO.StreamWriter(httpWebRequest.GetRequestStream());
            requestWriter.Write(eseDocument.OuterXml.ToString());
            requestWriter.Close();

            try
            {
                System.Net.WebResponse resp = httpWebRequest.GetResponse();
                System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream());
                string receivedFromESCRepository = sr.ReadToEnd();

                resp.Close();

                System.Xml.XmlDocument eseWcfDocument = this.GetESCRepositoryResponseDocument(receivedFromESCRepository);

                System.Xml.XmlNodeList errorNodes = eseWcfDocument.DocumentElement.SelectNodes("Errors/Error");

                if (errorNodes.Count > 0)
                {
                    //Let's go out an inspect all the errors.
                    foreach (XmlNode errorNode in errorNodes)
                    {
                        this.Errors.Add(new Error(errorNode.InnerText));
                    }
                }
                else
                {
                    XmlNode responseNode = eseWcfDocument.DocumentElement.SelectSingleNode("Response");

                    if (responseNode != null)
                    {
                        XmlNode baseEntityNode = responseNode.SelectSingleNode("BaseEntity");
                        if (baseEntityNode != null)
                        {
                            XmlNode updateNode = baseEntityNode.SelectSingleNode("Update");

                            if (updateNode.Attributes["executionResult"].Value.ToLower() == "true")
                            {
                                success = true;
                            }
                            else
                            {
                                success = false;

                                this.Errors.Add(new Error("Execution failed for method Update"));
                            }
                        }
                        else
                        {
                            this.Errors.Add(new Error("Response message does not contain a BaseEntity node"));
                        }

                    }
                    else
                    {
                        this.Errors.Add(new Error("No Response-node in eseDocument"));
                    }

                }

            }
            catch (Exception ex)
            {
                this.Errors.Add(new Error("SilverESCRepositoryBusinessObject.Update: " + ex.Message));
            }


            return success;
        }

        public bool Validate(IBaseEntity baseEntity, BaseEntityProperties validationProperties, string crudMethod)
        {
            return true;
        }

        /// <summary>
        /// Also overwritten with the configuration's name each time Configuration is set.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Stored for callers; the operations in this class take their endpoints from entity
        /// configuration instead.
        /// </summary>
        public string ConfigurationServiceAddress
        {
            set
            {
                this.configurationServiceAddress = value;
            }
            get
            {
                return this.configurationServiceAddress;
            }
        }

        /// <summary>
        /// Exposes the live collection, so callers can read and clear the messages added by any
        /// operation.
        /// </summary>
        public Errors Errors
        {
            get
            {
                return errors;
            }
        }

        /// <summary>
        /// XmlIgnore keeps the configuration out of XML serialization, just as NonSerialized keeps
        /// the field out of binary serialization.
        /// </summary>
        [XmlIgnore()]
        public BusinessObjectConfiguration Configuration
        {
            get
            {
                return this.configuration;
            }
            set
            {
                // The field is assigned before Name is read, so a null value is stored first and
                // then throws on the next line.
                this.configuration = value;
                this.name = this.configuration.Name;
            }
        }

        /// <summary>
        /// Plain storage; not used by the operations in this class.
        /// </summary>
        public BusinessEntityProperties SecurityProperties
        {
            get{return securityProperties;}
            set{securityProperties = value;}
        }

        /// <summary>
        /// Plain storage; not used by the operations in this class.
        /// </summary>
        public Silver.Security.Interfaces.IUserAccessTokenProvider UserAccessTokenProvider
        {
            get{return userAccessTokenProvider; }
            set{userAccessTokenProvider  = value;}
        }

        /// <summary>
        /// Produces the shape every request shares: SilverEntityServerMessage/Request/BaseEntities,
        /// plus two empty Request attributes that Create fills by name. The result is
        /// &lt;SilverEntityServerMessage&gt;&lt;Request silverConfigurationServerAddress=""
        /// silverBusinessControllerConfigurationFileName=""&gt;&lt;BaseEntities
        /// /&gt;&lt;/Request&gt;&lt;/SilverEntityServerMessage&gt;.
        /// </summary>
        private System.Xml.XmlDocument NewRequestBaseEntityCreateMessage()
        {
            System.Xml.XmlDocument newDocument = NewRequestDocument();

            System.Xml.XmlNode XMLNode = newDocument.CreateElement("BaseEntities");
            newDocument.DocumentElement.SelectSingleNode("Request").AppendChild(XMLNode);

            // The attribute is created empty so that the calling operation can later set its value
            // through the Attributes indexer.
            System.Xml.XmlAttribute XMLAttribute = newDocument.CreateAttribute("silverConfigurationServerAddress");


            //Add it to the Request node
            newDocument.DocumentElement.SelectSingleNode("Request").Attributes.Append(XMLAttribute);

            //Add it to the Request node
            XMLAttribute = newDocument.CreateAttribute("silverBusinessControllerConfigurationFileName");
            newDocument.DocumentElement.SelectSingleNode("Request").Attributes.Append(XMLAttribute);


            return newDocument;
        }

        /// <summary>
        /// Builds the same skeleton as the Create builder, for Update.
        /// </summary>
        private System.Xml.XmlDocument NewRequestBaseEntityUpdateMessage()
        {
            System.Xml.XmlDocument newDocument = NewRequestDocument();

            System.Xml.XmlNode XMLNode = newDocument.CreateElement("BaseEntities");
            newDocument.DocumentElement.SelectSingleNode("Request").AppendChild(XMLNode);

            System.Xml.XmlAttribute XMLAttribute = newDocument.CreateAttribute("silverConfigurationServerAddress");

            newDocument.DocumentElement.SelectSingleNode("Request").Attributes.Append(XMLAttribute);

            XMLAttribute = newDocument.CreateAttribute("silverBusinessControllerConfigurationFileName");
            newDocument.DocumentElement.SelectSingleNode("Request").Attributes.Append(XMLAttribute);

            return newDocument;
        }

        /// <summary>
        /// Builds the same skeleton as the Create builder, for Retrieve.
        /// </summary>
        private System.Xml.XmlDocument NewRequestBaseEntityRetrieveMessage()
        {
            System.Xml.XmlDocument newDocument = NewRequestDocument();

            System.Xml.XmlNode XMLNode = newDocument.CreateElement("BaseEntities");
            newDocument.DocumentElement.SelectSingleNode("Request").AppendChild(XMLNode);

            System.Xml.XmlAttribute XMLAttribute = newDocument.CreateAttribute("silverConfigurationServerAddress");

            newDocument.DocumentElement.SelectSingleNode("Request").Attributes.Append(XMLAttribute);

            XMLAttribute = newDocument.CreateAttribute("silverBusinessControllerConfigurationFileName");
            newDocument.DocumentElement.SelectSingleNode("Request").Attributes.Append(XMLAttribute);

            return newDocument;
        }

        /// <summary>
        /// Creates the root element and its single Request child; the operation-specific builders
        /// add everything else.
        /// </summary>
        private System.Xml.XmlDocument NewRequestDocument()
        {
            System.Xml.XmlDocument newDocument = new System.Xml.XmlDocument();
            // The XML declaration is kept as a node of the document, so OuterXml, which is what
            // gets posted, begins with it.
            string strNewDocument = "<?xml version='1.0' encoding='UTF-8' ?><SilverEntityServerMessage />";
            newDocument.LoadXml(strNewDocument);
            newDocument.DocumentElement.AppendChild(newDocument.CreateElement("Request"));

            return newDocument;

        }

        /// <summary>
        /// Turns the reply text into a DOM; empty or malformed text makes LoadXml throw an
        /// XmlException, which each calling operation catches and records.
        /// </summary>
        private System.Xml.XmlDocument GetESCRepositoryResponseDocument(string receivedFromESCRepository)
        {
            System.Xml.XmlDocument result = new System.Xml.XmlDocument();
            result.LoadXml(receivedFromESCRepository);

            return result;
        }

        /// <summary>
        /// Appends every entry of the given list to this object's Errors in order, keeping the
        /// entries already there; the same Error instances end up in both collections.
        /// </summary>
        protected void CopyToErrorCollection(Errors list)
        {
            foreach (Error item in list)
            {
                this.Errors.Add(item);
            }
        }

    }
}
