/*
 * Loads one page of business entities into this list, which is itself the collection of results.
 * GetEntities first runs the entity security check and then branches on the domain of the main
 * base entity. The two XML repository domains post an XML request and build items from the reply.
 * OData builds a filtered, ordered key request, counts the matches, reads a page of keys, reads
 * missing rows into the data object cache and fetches each item through DoMapping. OleDB and ESE
 * build SQL, count the rows, read them and fetch each item by its key value. Most failures go into
 * the shared errors list instead of being thrown, and the paging fields are set after a read.
 */
using Newtonsoft.Json;
using Silver.BusinessEntities.OData;
using Silver.Cache;
using Silver.Configuration;
using Silver.Configuration.OData;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;
using Silver.WebServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Represents a List of objects of a specific Type
    /// </summary>
    [Serializable()]
    public class BusinessEntityList :List<IBusinessEntity>,IBusinessEntityList 
    {
        private string               name;
        /// <summary>
        /// Becomes 1-based after a read. It is derived from the start row and the page size, so
        /// start row 20 with page size 10 gives page 3.
        /// </summary>
        private int                  pageIndex                     = 0;
        private int                  pageCount                     = 0;
        /// <summary>
        /// Starts at 10. After a read it holds the size that was actually used, which is the
        /// requested size clamped to 1..1000. The property setter turns zero or negative values
        /// into 10.
        /// </summary>
        private int                  pageSize                      = 10;
        /// <summary>
        /// Total number of matches reported by the count request or count query, not the number of
        /// items on the page. It is reset to 0 at the start of every GetEntities call.
        /// </summary>
        private int                  selectCount                   = 0;
        /// <summary>
        /// Zero means no limit. A positive value caps pageCount after a read, and in the SQL path
        /// without server paging it also caps how many rows are requested.
        /// </summary>
        private int                  maxPages                      = 0;

        /// <summary>
        /// SQL text of the last query that was sent to an OleDB or ESE source. When the rows come
        /// from the data object cache, it keeps the value it had before.
        /// </summary>
        private string               sqlStatement;
        private string               odataRequest;
        private bool                 isFunctionTable               = false;
        private bool                 allowExcelExport              = false;
        /// <summary>
        /// Collects every problem met by GetEntities and its helpers instead of throwing. Several
        /// steps check its count, so an earlier error also stops later security predicates from
        /// being added.
        /// </summary>
        private Silver.Core.Errors   errors                        = new Core.Errors();
        private BusinessEntityConfiguration  configuration         = null;
        private BusinessEntityListConfiguration  listConfiguration = null;
        private SilverCopyActionConstraints  silverCopyActionConstraints = null;
        private DataFetchStrategyComponents  dataFetchStrategyComponents = null;   
        /// <summary>
        /// Created for each list and given to every item entity built without controllerMethods as
        /// its GlobalBasementCallCache, so all items of a read share one instance.
        /// </summary>
        private SilverBasementCallCache      basementCallCache            = new SilverBasementCallCache();
        /// <summary>
        /// Gives the per-domain data object caches used to reuse whole query results and single
        /// OData rows. It is also handed to every item entity built here.
        /// </summary>
        private SilverDataObjectCacheController dataObjectCacheController = null; 
        private SilverBusinessObjects businessObjects               = null;
        /// <summary>
        /// Used by the look-up data object that resolves IN look-ups and label look-ups, and by
        /// GetLookUpSubQuery for SilverSession values. These internal uses read the field itself,
        /// not the SecurityProperties getter that prefers the session proxy.
        /// </summary>
        private BusinessEntityProperties securityProperties         = null;
        /// <summary>
        /// Extra parameters. The SQL path appends them as function table parameters, and each
        /// item's Fetch receives them. When the collection is empty, the key-based DoMapping passes
        /// null instead.
        /// </summary>
        private BusinessEntityProperties parameters                 = new BusinessEntityProperties();
        /// <summary>
        /// Used as it is set to get the OData access token and to build look-ups and items. The
        /// getter that prefers the session proxy is not used inside GetEntities.
        /// </summary>
        private IUserAccessTokenProvider userAccessTokenProvider    = null; 
        private ISilverUserSessionProxy  userSessionProxy           = null;
        private IWebClientExceptionHandler webClientExceptionHandler = null;
        /// <summary>
        /// Passed to the security evaluation of the search entity and to every item entity built
        /// directly, so the same privileges apply to the list check and to each fetch.
        /// </summary>
        private PrivilegedActions        privilegedActions          = new PrivilegedActions();
        /// <summary>
        /// When set, item entities are created through it. In that case none of the session, cache
        /// and base entity wiring in the alternative branches is applied by this list.
        /// </summary>
        private IControllerMethods       controllerMethods          = null;
        /// <summary>
        /// Replaced with an empty list at the start of every GetEntities call. Only the SQL path
        /// fills it, with the first column of every returned row, including rows outside the
        /// current page.
        /// </summary>
        private List<string> allKeyValues                           = null;
        /// <summary>
        /// Set only when the security check returns Blocked. It is not cleared at the start of a
        /// later call.
        /// </summary>
        private bool blocked                                        = false;
        public BusinessEntityList()
        {
        }
        /// <summary>
        /// Sets only the entity configuration. The list configuration, the fetch strategy and the
        /// service providers must still be assigned through their properties before GetEntities can
        /// read anything.
        /// </summary>
        public BusinessEntityList(BusinessEntityConfiguration config)
        {
            this.Configuration  = config;
        }

        /// <summary>
        /// MainMethod to fill the Collection of BusinessEntities.
        /// </summary>
        public virtual void GetEntities(IBusinessEntity searchEntity, SilverBusinessObjects businessObjects,int startRowIndex, int pageSize)
        {
            // The list is emptied and the counters are reset first. A call that ends early,
            // through an error or a blocked security check, therefore leaves an empty list and a
            // zero count instead of the previous page.
            Clear();
            selectCount = 0;
            allKeyValues = new List<string>();

            try
            {
                // Nothing is read without fetch strategy components. In that case only the final
                // else records an error.
                if (dataFetchStrategyComponents != null)
                {
                    // The main base entity drives the whole call: its domain selects the branch
                    // below, and its configuration supplies the OData service or the OleDB
                    // connection. A search entity without a Main base entity fails here and ends
                    // in the general catch.
                    IBaseEntity mainBaseEntity = searchEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");
                    BaseEntityConfiguration baseEntityConfiguration = mainBaseEntity.Configuration.BaseEntity;

                    // Security is evaluated once per call, with this list's privileged actions,
                    // before any source is contacted. Its errors are copied. Blocked sets Blocked
                    // and returns with no items. Filtered is used later by the OData and SQL
                    // branches to add filter and exception predicates.
                    BusinessEntitySecurity entitySecurity = new BusinessEntitySecurity(searchEntity);
                    entitySecurity.PrivilegedActions = privilegedActions;
                    PreCheckResults preCheckresult = entitySecurity.Evaluate();

                    foreach (Silver.Core.Error securityError in entitySecurity.Errors)
                        errors.Add(securityError) ;
                    if (preCheckresult == PreCheckResults.Blocked)
                    {
                        blocked = true;
                        return;
                    }

                    // A single look-up data object serves the whole call. It resolves label
                    // look-ups in the ESCRepository branch and the IN look-ups of security filters
                    // and exceptions in the OData and SQL branches.
                    SilverLookUpDataObject lookUpDataObject = new SilverLookUpDataObject(
                        securityProperties,
                        dataObjectCacheController,
                        userAccessTokenProvider,
                        webClientExceptionHandler);
                    // Repository branch. The request is built from the list configuration, all
                    // base entities of the search entity, the business objects and the filled
                    // search properties, then posted as XML. Each ListItem of the reply becomes a
                    // new item. Any exception here is recorded with the GetEntities prefix, and
                    // the call returns normally.
                    if (searchEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main").Configuration.BaseEntity.Domain == "ESERepository")
                    {
                        try
                        {
                            // The template already holds Request, BusinessEntityList with empty
                            // name and version, Configuration with an empty BusinessEntity, and
                            // GetEntities. The lines below only fill attribute values, so these
                            // SelectSingleNode calls depend on that fixed shape.
                            XmlDocument outgoingMessage = NewRequestBusinessEntityListGetEntitiesMessage();
                            outgoingMessage.DocumentElement.SelectSingleNode("Request").Attributes["silverConfigurationServerAddress"].Value = this.listConfiguration.SilverConfigurationServerAddress;
                            outgoingMessage.DocumentElement.SelectSingleNode("Request").Attributes["silverBusinessControllerConfigurationFileName"].Value = Path.GetFileName(this.listConfiguration.SilverBusinessControllerConfigurationFileName);
                            outgoingMessage.DocumentElement.SelectSingleNode("Request/BusinessEntityList").Attributes["name"].Value = this.listConfiguration.Name;
                            outgoingMessage.DocumentElement.SelectSingleNode("Request/BusinessEntityList").Attributes["version"].Value = this.listConfiguration.Version;
                            XmlNode request = outgoingMessage.DocumentElement.SelectSingleNode("Request/BusinessEntityList/GetEntities");
                            XmlNode bec = outgoingMessage.DocumentElement.SelectSingleNode("Request/BusinessEntityList/Configuration");
                            XmlNode businessEntityNode = outgoingMessage.DocumentElement.SelectSingleNode("Request/BusinessEntityList/Configuration/BusinessEntity");
                            // NewRequestBusinessEntityListGetEntitiesMessage always appends a
                            // BusinessEntity element under Configuration, so for messages built by
                            // it this check always passes.
                            if (businessEntityNode != null)
                            {
                                XmlAttribute beName = outgoingMessage.CreateAttribute("name");
                                XmlAttribute version = outgoingMessage.CreateAttribute("version");
                                beName.Value = searchEntity.Configuration.Name;
                                version.Value = searchEntity.Configuration.Version;
                                businessEntityNode.Attributes.Append(beName);
                                businessEntityNode.Attributes.Append(version);
                            }
                            // Every base entity of the search entity is listed with its mapping
                            // name, domain and version, not only the main one.
                            XmlNode bes = outgoingMessage.CreateElement("BaseEntities");
                            bec.AppendChild(bes);
                            foreach (BaseEntity be in searchEntity.BaseEntities)
                            {
                                XmlNode beNode = outgoingMessage.CreateElement("BaseEntity");
                                XmlAttribute name = outgoingMessage.CreateAttribute("name");
                                name.Value = be.Configuration.Name;
                                XmlAttribute domain = outgoingMessage.CreateAttribute("domain");
                                domain.Value = be.Configuration.BaseEntity.Domain;
                                XmlAttribute vers = outgoingMessage.CreateAttribute("version");
                                vers.Value = be.Configuration.Version;
                                beNode.Attributes.Append(name);
                                beNode.Attributes.Append(domain);
                                beNode.Attributes.Append(vers);
                                bes.AppendChild(beNode);
                            }
                            // Every business object passed in is listed with its name, domain and
                            // version. An empty collection gives an empty BusinessObjects element.
                            XmlNode businessObjectsNode = outgoingMessage.CreateElement("BusinessObjects");
                            bec.AppendChild(businessObjectsNode);
                            foreach (ISilverBusinessObject bo in businessObjects)
                            {
                                XmlNode boNode = outgoingMessage.CreateElement("BusinessObject");
                                XmlAttribute boName = outgoingMessage.CreateAttribute("name");
                                boName.Value = bo.Configuration.Name;
                                XmlAttribute boDomain = outgoingMessage.CreateAttribute("domain");
                                boDomain.Value = bo.Configuration.Domain;
                                XmlAttribute boVersion = outgoingMessage.CreateAttribute("version");
                                boVersion.Value = bo.Configuration.Version;
                                boNode.Attributes.Append(boName);
                                boNode.Attributes.Append(boDomain);
                                boNode.Attributes.Append(boVersion);
                                businessObjectsNode.AppendChild(boNode);
                            }
                            // Only plain properties (empty mapping type) that hold a value become
                            // criteria. Each is sent with operator EQ whatever the property's own
                            // search operator is, and its value is the base property's string
                            // form.
                            XmlNode props = outgoingMessage.CreateElement("Properties");
                            request.AppendChild(props);
                            foreach (BusinessEntityProperty bep in searchEntity.Properties)
                            {
                                if (bep.Mapping.Type == "")
                                {
                                    if (bep.Value != null)
                                    {
                                        XmlNode prop = outgoingMessage.CreateElement("Property");
                                        XmlAttribute name = outgoingMessage.CreateAttribute("name");
                                        XmlAttribute value = outgoingMessage.CreateAttribute("value");
                                        XmlAttribute op = outgoingMessage.CreateAttribute("operator");
                                        name.Value = bep.Name;
                                        value.Value = bep.Base.ValueToString;
                                        op.Value = "EQ";
                                        prop.Attributes.Append(name);
                                        prop.Attributes.Append(value);
                                        prop.Attributes.Append(op);
                                        props.AppendChild(prop);
                                    }
                                }
                            }
                            // The address comes from the repository settings of the main base
                            // entity. The message is posted as text/xml with the process's default
                            // credentials, and ContentLength is the UTF-8 byte count of the XML,
                            // so non-ASCII text is counted in bytes, not characters.
                            Uri uri = new Uri(searchEntity.BaseEntities.Find(p => p.Behaviour == "Main").Configuration.BaseEntity.Domains.ESERepository.ServiceAddress);
                            HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(uri);
                            httpReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; SLCC1; .NET CLR 2.0.50727)";
                            httpReq.Method = "POST";
                            httpReq.UseDefaultCredentials = true;
                            httpReq.ContentLength = System.Text.Encoding.UTF8.GetByteCount(outgoingMessage.OuterXml);
                            httpReq.ContentType = "text/xml";

                            // StreamWriter writes UTF-8 by default, which matches the byte count
                            // set above. Closing the writer finishes the request body before the
                            // response is requested.
                            StreamWriter streamWriter = new StreamWriter(httpReq.GetRequestStream());
                            streamWriter.Write(outgoingMessage.OuterXml);
                            streamWriter.Close();
                            WebResponse httpResp = null;
                            string receivedFromESERepository = "";
                            // A failed call, whether a network error or an error status, is
                            // recorded and leaves the received text empty, so no parsing follows.
                            // The response is closed in finally either way.
                            try
                            {
                                httpResp = httpReq.GetResponse();
                                StreamReader reader = new StreamReader(httpResp.GetResponseStream());
                                receivedFromESERepository = reader.ReadToEnd();
                            }
                            catch (Exception ex)
                            {
                                errors.Add(new Core.Error("EntityServer error: " + ex.Message));
                            }
                            finally
                            {
                                if (httpResp != null)
                                    httpResp.Close();
                            }
                            if (receivedFromESERepository.Length > 0)
                            {
                                // A reply that mentions the access-denied page adds two errors,
                                // the second one carrying the whole reply text. Parsing still goes
                                // on, and a reply that is not XML then fails and is recorded by
                                // this branch's catch.
                                if (receivedFromESERepository.ToLower().Contains("sysaccessdenied.aspx"))
                                {
                                    errors.Add(new Core.Error("Synergy.Net Access Denied (License)"));
                                    errors.Add(new Core.Error("Synergy.Net EntityServer data: " + receivedFromESERepository));
                                }
                                // The text is cut at the first script tag before it is loaded as
                                // XML, so anything after that tag is ignored.
                                XmlDocument receivedMessage = GetESERepositoryResponseDocument(receivedFromESERepository);
                                XmlNode getEntities = receivedMessage.DocumentElement.SelectSingleNode("Response/BusinessEntityList/GetEntities");

                                // Items are built only when GetEntities carries executionResult
                                // exactly "true". Otherwise the list stays empty, but the
                                // Errors/Error elements of the reply are still copied below.
                                if (getEntities != null)
                                {
                                    if (getEntities.Attributes["executionResult"] != null)
                                    {
                                        if (getEntities.Attributes["executionResult"].Value == "true")
                                        {
                                            XmlNodeList businessEntities = getEntities.SelectNodes("ListItem");
                                            foreach (XmlNode businessEntity in businessEntities)
                                            {
                                                IBusinessEntity listItemEntity;

                                                // Items built by controllerMethods get nothing wired
                                                // here. Items built directly share the search
                                                // entity's BaseEntities and configuration, plus this
                                                // list's cache controller and token provider.
                                                if (controllerMethods != null)
                                                {
                                                    listItemEntity = controllerMethods.InstantiateBusinessEntity(searchEntity.Configuration, false);
                                                }
                                                else
                                                {
                                                    listItemEntity = new BusinessEntity(searchEntity.Configuration, false);
                                                    listItemEntity.BaseEntities = searchEntity.BaseEntities;
                                                    listItemEntity.Configuration = searchEntity.Configuration;
                                                    listItemEntity.DataObjectCacheController = dataObjectCacheController;
                                                    listItemEntity.UserAccessTokenProvider = userAccessTokenProvider;
                                                }
                                                // Each returned Property is matched against every
                                                // item property by the text
                                                // BaseEntityName.PropertyName. For example, property
                                                // Name of base entity Customer matches
                                                // name="Customer.Name". Empty values are skipped, so
                                                // the item keeps its default, and properties without
                                                // a base mapping never match.
                                                XmlNodeList results = businessEntity.SelectNodes("Properties/Property");
                                                foreach (XmlNode result in results)
                                                {
                                                    foreach (BusinessEntityProperty listItemProp in listItemEntity.Properties)
                                                    {
                                                        if (result.Attributes["value"].Value.Length > 0)
                                                        {
                                                            if (listItemProp.Base != null)
                                                            {
                                                                if (listItemProp.Base.Mapping.BaseEntityName + "." + listItemProp.Name == result.Attributes["name"].Value)
                                                                {
                                                                    // datetime values are parsed with DateTime.Parse in
                                                                    // the current culture, and blank text leaves the
                                                                    // property unchanged. Every other type is stored as
                                                                    // the raw attribute string.
                                                                    if (listItemProp.Mapping.DataType == "datetime")
                                                                    {
                                                                        if (result.Attributes["value"].Value.Trim().Length > 0)
                                                                        {
                                                                            listItemProp.Value = DateTime.Parse(result.Attributes["value"].Value);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        listItemProp.Value = result.Attributes["value"].Value;
                                                                    }
                                                                    // A termedLabelText attribute replaces the label
                                                                    // text on the property's mapping. The mapping may be
                                                                    // shared with other items built from the same
                                                                    // configuration.
                                                                    if (result.Attributes["termedLabelText"] != null)
                                                                    {
                                                                        listItemProp.Mapping.Label.LabelText = result.Attributes["termedLabelText"].Value;
                                                                    }
                                                                    // For look-up labels: with a look-up domain base,
                                                                    // only its data key type is set here. Otherwise the
                                                                    // display text is taken from the reply's lookUpValue
                                                                    // attribute.
                                                                    Silver.Configuration.BaseEntityPropertyMappingLabel labelControl = listItemProp.Base.Mapping.LabelControl;
                                                                    if (labelControl != null)
                                                                    {
                                                                        if (labelControl.LookUp != null)
                                                                        {
                                                                            if (labelControl.LookUp.LookUpDomainBase != null)
                                                                            {
                                                                                labelControl.LookUp.LookUpDomainBase.DataKeyDataType = listItemProp.Mapping.DataType;
                                                                            }
                                                                            else
                                                                            {
                                                                                listItemProp.LookUpValue = result.Attributes["lookUpValue"].Value;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // URLs are built only after every property value is
                                                // set, and then the item is appended. Item order
                                                // follows the ListItem order of the reply.
                                                listItemEntity.ConstructNavigateUrls();
                                                Add(listItemEntity);
                                            }
                                        }
                                    }
                                    // Errors/Error elements of the reply are copied with an
                                    // EntityServer prefix even when executionResult is false or
                                    // missing.
                                    XmlNodeList errorNodes = receivedMessage.DocumentElement.SelectNodes("Errors/Error");
                                    foreach (XmlNode errorNode in errorNodes)
                                    {
                                        errors.Add(new Core.Error("EntityServer: " + errorNode.InnerText));
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors.Add(new Core.Error("BusinessEntityList.GetEntities: " + ex.Message));
                        }
                    }
                    // Same request and reply handling as the branch above, with these differences.
                    // Base entity elements carry the base entity configuration's own name and
                    // version. The reply is loaded without cutting script text. Guid values lose
                    // their braces. Label look-ups with a domain base are resolved at once through
                    // the look-up data object.
                    if (searchEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main").Configuration.BaseEntity.Domain == "ESCRepository")
                    {
                        try
                        {
                            // BusinessEntityListGetEntities
                            XmlDocument outgoingMessage = NewRequestBusinessEntityListGetEntitiesMessage();
                            outgoingMessage.DocumentElement.SelectSingleNode("Request").Attributes["silverConfigurationServerAddress"].Value =
                            this.listConfiguration.SilverConfigurationServerAddress;
                            outgoingMessage.DocumentElement.SelectSingleNode("Request").Attributes["silverBusinessControllerConfigurationFileName"].Value =
                            System.IO.Path.GetFileName(this.listConfiguration.SilverBusinessControllerConfigurationFileName);
                            outgoingMessage.DocumentElement.SelectSingleNode("Request/BusinessEntityList").Attributes["name"].Value =
                            this.listConfiguration.Name;
                            outgoingMessage.DocumentElement.SelectSingleNode("Request/BusinessEntityList").Attributes["version"].Value =
                            this.listConfiguration.Version;

                            XmlNode request =
                            outgoingMessage.DocumentElement.SelectSingleNode("Request/BusinessEntityList/GetEntities");
                            XmlNode bec =
                            outgoingMessage.DocumentElement.SelectSingleNode("Request/BusinessEntityList/Configuration");
                            XmlNode businessEntityNode =
                            outgoingMessage.DocumentElement.SelectSingleNode("Request/BusinessEntityList/Configuration/BusinessEntity");
                            if (businessEntityNode != null)
                            {
                                XmlAttribute beName = outgoingMessage.CreateAttribute("name");
                                XmlAttribute version = outgoingMessage.CreateAttribute("version");
                                beName.Value =
                                searchEntity.Configuration.Name;
                                version.Value =
                                searchEntity.Configuration.Version;
                                businessEntityNode.Attributes.Append(beName);
                                businessEntityNode.Attributes.Append(version);
                            }
                            XmlNode bes = outgoingMessage.CreateElement("BaseEntities");
                            bec.AppendChild(bes);
                            // Here the name and version come from the base entity configuration
                            // itself, not from its mapping as in the other repository branch.
                            foreach (BaseEntity be in searchEntity.BaseEntities)
                            {
                                XmlNode beNode = outgoingMessage.CreateElement("BaseEntity");
                                XmlAttribute name = outgoingMessage.CreateAttribute("name");
                                name.Value = be.Configuration.BaseEntity.Name;
                                XmlAttribute domain = outgoingMessage.CreateAttribute("domain");
                                domain.Value = be.Configuration.BaseEntity.Domain;
                                XmlAttribute vers = outgoingMessage.CreateAttribute("version");
                                vers.Value = be.Configuration.BaseEntity.Version;
                                beNode.Attributes.Append(name);
                                beNode.Attributes.Append(domain);
                                beNode.Attributes.Append(vers);
                                bes.AppendChild(beNode);
                            }
                            XmlNode businessObjectsNode = outgoingMessage.CreateElement("BusinessObjects");
                            bec.AppendChild(businessObjectsNode);
                            foreach (ISilverBusinessObject bo in businessObjects)
                            {
                                XmlNode boNode = outgoingMessage.CreateElement("BusinessObject");
                                XmlAttribute boName = outgoingMessage.CreateAttribute("name");
                                boName.Value = bo.Configuration.Name;
                                XmlAttribute boDomain = outgoingMessage.CreateAttribute("domain");
                                boDomain.Value = bo.Configuration.Domain;
                                XmlAttribute boVersion = outgoingMessage.CreateAttribute("version");
                                boVersion.Value = bo.Configuration.Version;
                                boNode.Attributes.Append(boName);
                                boNode.Attributes.Append(boDomain);
                                boNode.Attributes.Append(boVersion);
                                businessObjectsNode.AppendChild(boNode);
                            }
                            XmlNode props = outgoingMessage.CreateElement("Properties");
                            request.AppendChild(props);
                            foreach (BusinessEntityProperty bep in searchEntity.Properties)
                            {
                                if (bep.Mapping.Type == "")
                                {
                                    if (bep.Value != null)
                                    {
                                        XmlNode prop = outgoingMessage.CreateElement("Property");
                                        XmlAttribute name = outgoingMessage.CreateAttribute("name");
                                        XmlAttribute value = outgoingMessage.CreateAttribute("value");
                                        XmlAttribute op = outgoingMessage.CreateAttribute("operator");
                                        name.Value = bep.Name;
                                        value.Value = bep.Base.ValueToString;
                                        op.Value = "EQ";
                                        prop.Attributes.Append(name);
                                        prop.Attributes.Append(value);
                                        prop.Attributes.Append(op);
                                        props.AppendChild(prop);
                                    }
                                }
                            }
                            Uri uri = new Uri(searchEntity.BaseEntities.Find(p => p.Behaviour == "Main").Configuration.BaseEntity.Domains.ESCRepository.ServiceAddress);
                            HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(uri);
                            httpReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0)";
                            httpReq.Method = "POST";
                            httpReq.UseDefaultCredentials = true;
                            httpReq.ContentLength = System.Text.Encoding.UTF8.GetByteCount(outgoingMessage.OuterXml);
                            httpReq.ContentType = "text/xml";
                            StreamWriter streamWriter = new StreamWriter(httpReq.GetRequestStream());
                            streamWriter.Write(outgoingMessage.OuterXml);
                            streamWriter.Close();

                            WebResponse httpResp = null;
                            string receivedFromESCRepository = "";
                            try
                            {
                                httpResp = httpReq.GetResponse();
                                StreamReader reader = new StreamReader(httpResp.GetResponseStream());
                                receivedFromESCRepository = reader.ReadToEnd();
                            }
                            catch (Exception ex)
                            {
                                errors.Add(new Core.Error("EntityServer error: " + ex.Message));
                            }
                            finally
                            {
                                if (httpResp != null)
                                    httpResp.Close();
                            }
                            // The reply is loaded as it is, so text that is not well-formed XML
                            // throws and is recorded by this branch's catch.
                            if (receivedFromESCRepository.Length > 0)
                            {
                                XmlDocument receivedMessage = new XmlDocument();
                                receivedMessage.LoadXml(receivedFromESCRepository);
                                XmlNode getEntities = receivedMessage.DocumentElement.SelectSingleNode("Response/BusinessEntityList/GetEntities");
                                
                                if (getEntities != null)
                                {
                                    if (getEntities.Attributes["executionResult"] != null)
                                    {
                                        if (getEntities.Attributes["executionResult"].Value == "true")
                                        {
                                            XmlNodeList businessEntities = getEntities.SelectNodes("ListItem");
                                            foreach (XmlNode businessEntity in businessEntities)
                                            {
                                                IBusinessEntity listItemEntity;

                                                if (controllerMethods != null)
                                                {
                                                    listItemEntity = controllerMethods.InstantiateBusinessEntity(searchEntity.Configuration, false);
                                                }
                                                else
                                                {
                                                    listItemEntity = new BusinessEntity(searchEntity.Configuration, false);
                                                    listItemEntity.BaseEntities = searchEntity.BaseEntities;
                                                    listItemEntity.Configuration = searchEntity.Configuration;
                                                    listItemEntity.DataObjectCacheController = dataObjectCacheController;
                                                    listItemEntity.UserAccessTokenProvider = userAccessTokenProvider;
                                                }
                                                XmlNodeList results = businessEntity.SelectNodes("Properties/Property");
                                                foreach (XmlNode result in results)
                                                {
                                                    foreach (BusinessEntityProperty listItemProp in listItemEntity.Properties)
                                                    {
                                                        if (result.Attributes["value"].Value.Length > 0)
                                                        {
                                                            if (listItemProp.Base != null)
                                                            {
                                                                {
                                                                    if (listItemProp.Base.Mapping.BaseEntityName + "." + listItemProp.Name == result.Attributes["name"].Value)
                                                                    {
                                                                        // Guid values are stored without braces, so
                                                                        // {0A1B-22} becomes 0A1B-22. Every other type,
                                                                        // datetime included, keeps the raw attribute string.
                                                                        if (listItemProp.Mapping.DataType == "guid")
                                                                        {
                                                                            listItemProp.Value = result.Attributes["value"].Value.Replace("{", "").Replace("}", "");
                                                                        }
                                                                        else
                                                                        {
                                                                            listItemProp.Value = result.Attributes["value"].Value;
                                                                        }
                                                                        if (result.Attributes["termedLabelText"] != null)
                                                                        {
                                                                            listItemProp.Mapping.Label.LabelText = result.Attributes["termedLabelText"].Value;
                                                                        }
                                                                        Silver.Configuration.BaseEntityPropertyMappingLabel labelControl = listItemProp.Base.Mapping.LabelControl;
                                                                        if (labelControl != null)
                                                                        {
                                                                            if (labelControl.LookUp != null)
                                                                            {
                                                                                // With a look-up domain base, the look-up's field
                                                                                // value is set from the stored value. Unless the
                                                                                // look-up is itself OData, its display text is then
                                                                                // fetched at once, which is one query per such
                                                                                // property per item.
                                                                                if (labelControl.LookUp.LookUpDomainBase != null)
                                                                                {
                                                                                    labelControl.LookUp.LookUpDomainBase.DataKeyDataType = listItemProp.Mapping.DataType;
                                                                                    listItemProp.Base.LabelLookUp.FieldValue = listItemProp.ValueToString;
                                                                                    if (listItemProp.Base.LabelLookUp.Configuration.Domain != "OData")
                                                                                        listItemProp.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(listItemProp.Base.LabelLookUp);
                                                                                }
                                                                                else
                                                                                {
                                                                                    // The returned value may not exactly match a value in the list,
                                                                                    // therefore lookUpValues are received from the server in addition to the value itself.
                                                                                    if (result.Attributes["lookUpValue"] != null)
                                                                                    {
                                                                                        listItemProp.LookUpValue = result.Attributes["lookUpValue"].Value;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Items are appended in reply order after their
                                                // navigate URLs are built from the filled values.
                                                listItemEntity.ConstructNavigateUrls();
                                                Add(listItemEntity);
                                            }
                                        }
                                    }
                                    XmlNodeList errorNodes = receivedMessage.DocumentElement.SelectNodes("Errors/Error");
                                    foreach (XmlNode errorNode in errorNodes)
                                    {
                                        errors.Add(new Core.Error("EntityServer: " + errorNode.InnerText));
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors.Add(new Core.Error("BusinessEntityList.GetEntities: " + ex.Message));
                        }
                    }
                    // OData branch. A filter is built from search values, query extensions,
                    // signatures, security filters, exceptions and copy-action constraints. A
                    // count request then gives selectCount, and a page request returns key rows.
                    // Rows for keys that are not yet cached are read in small groups into the data
                    // object cache, and DoMapping turns each key into a fetched item.
                    if (baseEntityConfiguration.Domain == "OData")
                    {
                        // The token for the main domain and its identifier authorizes every
                        // request in this branch. Its Trace flag switches on the timestamped log
                        // file written throughout the branch.
                        SilverUserAccessToken userAccessToken = userAccessTokenProvider.GetUserAccessToken(baseEntityConfiguration.Domain,baseEntityConfiguration.DomainIdentifier);

                        bool trace = false;
                        if (userAccessToken != null)
                            if (userAccessToken.Trace)
                                trace = true;

                        // Trace logs go to one folder per solution and token identifier under a
                        // fixed root. The folder is created only while tracing, and each call
                        // writes a new file named by its start time down to the millisecond.
                        string logFilePath = "C:\\JTRACE\\" + userAccessToken.SolutionName;
                        if (trace)
                            logFilePath = logFilePath + "\\" + userAccessToken.Identifier;
                        if (!System.IO.Directory.Exists(logFilePath) & trace)
                            System.IO.Directory.CreateDirectory(logFilePath);

                        DateTime oDTStart = DateTime.Now;
                        string logFileName = logFilePath + "\\GetEntities_" +
                            DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".log";
                        if (trace)
                            if (!System.IO.File.Exists(logFileName)) 
                                System.IO.File.Create(logFileName).Close();

                        if (trace)
                            System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " Start" + Environment.NewLine + Environment.NewLine);

                        // Built from the main base entity's service root and resource path.
                        // Select, filter, order, count, skip and top are all set on this one
                        // builder before it is turned into request URIs.
                        SilverODataRequestBuilder qb = new SilverODataRequestBuilder(mainBaseEntity.Domains.OData.ServiceRootURL, mainBaseEntity.Domains.OData.ResourcePath);

                        ValueEvaluatorContext evaluatorContext = new ValueEvaluatorContext(searchEntity);

                        // The requested page size clamped to 1..1000 is the OData page size: 0 or
                        // a negative value gives 1, and 5000 gives 1000. It also becomes
                        // this.pageSize at the end.
                        int maxBatchSize = Math.Clamp(pageSize, 1, 1000);

                        string keyODataPropertyName = "";
                        string mainBaseEntityName = "";
                        string mainServiceName = "";
                        string mainDomainIdentifier = "";

                        BaseEntityConfigurationMapping mainBaseEntityConfiguration =
                                searchEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main").Configuration;
                        mainBaseEntityName = mainBaseEntityConfiguration.Name;
                        mainServiceName = mainBaseEntityConfiguration.BaseEntity.Domains.OData.ServiceName;
                        mainDomainIdentifier = mainBaseEntityConfiguration.BaseEntity.DomainIdentifier;

                        // Only the Main base entity builds the request. Every other base entity is
                        // skipped.
                        foreach (IBaseEntity be in searchEntity.BaseEntities)
                        {
                            if (be.Behaviour != "Main")
                            {
                                continue;
                            }
                            if (trace)
                                System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " Start construct OData Request" + Environment.NewLine);

                            // Only properties that map to a primary key of the search entity, and
                            // are not listed in the list's ExcludeProperties, are selected. The
                            // list request therefore returns key columns, and full values are read
                            // later for each key.
                            foreach (BaseEntityProperty bep in be.Properties)
                            {
                                BusinessEntityProperty containerProperty =
                                    searchEntity.Properties.Find(p => p.Mapping.Base.BaseEntityName == bep.Mapping.BaseEntityName &&
                                    p.Mapping.Base.BaseEntityPropertyName == bep.Mapping.BaseEntityPropertyName);
                                if (containerProperty != null)
                                {
                                    if (containerProperty.Mapping.Base.PrimaryKey)
                                    {
                                        SilverBusinessEntityListExcludeProperty dontGetProps =
                                            this.ListConfiguration.ExcludeProperties.Find(p => p.Name == containerProperty.Mapping.PropertyName);
                                        if (dontGetProps == null)
                                        {
                                            qb.AppendSelect(bep.Mapping.Domains.OData.PropertyName);
                                        }
                                    }
                                }
                            }
                            // For a single-entity composition the key name is taken from the main
                            // base entity here. It is set again from the configuration before rows
                            // are read, and that later value is the one used.
                            if (searchEntity.Configuration.Composition == "SingleEntity")
                            {
                                keyODataPropertyName = be.Properties.Find(p => p.Mapping.PrimaryKey).Mapping.Domains.OData.PropertyName;
                            }

                            // These builders are attached to the request while still empty and
                            // filled in the loops below. At top level the groups are ANDed:
                            // signatures, filters that always apply, the safety-or-exception
                            // group, search criteria, and copy-action constraints.
                            Silver.BusinessEntities.OData.AndBuilder signatureAndBuilder = new Silver.BusinessEntities.OData.AndBuilder();
                            Silver.BusinessEntities.OData.AndBuilder andBuilder = new Silver.BusinessEntities.OData.AndBuilder();
                            Silver.BusinessEntities.OData.AndBuilder copyActionConstraintsAndBuilder = new Silver.BusinessEntities.OData.AndBuilder();
                            Silver.BusinessEntities.OData.AndBuilder andBuilder3 = new Silver.BusinessEntities.OData.AndBuilder();
                            Silver.BusinessEntities.OData.AndBuilder overrulingFilterAndBuilder = new Silver.BusinessEntities.OData.AndBuilder();
                            Silver.BusinessEntities.OData.OrBuilder exceptionsOrBuilder = new Silver.BusinessEntities.OData.OrBuilder();
                            Silver.BusinessEntities.OData.AndBuilder safetyFilterAndBuilder = new Silver.BusinessEntities.OData.AndBuilder();
                            Silver.BusinessEntities.OData.OrBuilder exceptionsFilterOrBuilder = new Silver.BusinessEntities.OData.OrBuilder();

                            // The safety filters and the exceptions are ORed together inside
                            // exceptionsOrBuilder. A record passes if it meets the non-overruling security
                            // filters or matches any exception.
                            exceptionsOrBuilder.AppendFilter(safetyFilterAndBuilder);
                            exceptionsOrBuilder.AppendFilter(exceptionsFilterOrBuilder);
                            // Add the filters to the query
                            qb.AppendFilter(signatureAndBuilder);
                            qb.AppendFilter(overrulingFilterAndBuilder);
                            qb.AppendFilter(exceptionsOrBuilder);
                            qb.AppendFilter(andBuilder3);
                            qb.AppendFilter(andBuilder);
                            qb.AppendFilter(copyActionConstraintsAndBuilder);

                            // Every plain property (empty mapping type) adds at most one predicate
                            // to andBuilder, chosen by its search operator. Properties without a
                            // value add nothing, except with IN, NOTIN, ISNULL and ISNOTNULL.
                            foreach (BusinessEntityProperty prop in searchEntity.Properties)
                            {
                                if (prop.Mapping.Type == "")
                                {
                                    string op = prop.SearchOperator.ToLower();
                                    if (op == "in" || op == "notin")
                                    {
                                        // IN with values [1, null, 3] gives (eq 1 or eq 3), and
                                        // NOTIN gives (ne 1 and ne 3). Null entries are skipped. A
                                        // missing list, or one with no usable entries, adds a
                                        // NEVER predicate, so the request matches nothing instead
                                        // of everything.
                                        if (prop.InValues != null)
                                        {
                                            SQLValues sqlValues = new SQLValues();

                                            // IN joins equal terms with or; NOTIN joins not-equal terms with and.
                                            Silver.BusinessEntities.OData.BuilderBase filterBuilder = op == "notin" ? new Silver.BusinessEntities.OData.AndBuilder() : new Silver.BusinessEntities.OData.OrBuilder();

                                            if (prop.InValues is System.Collections.IList list)
                                            {
                                                foreach (object val in list)
                                                {
                                                    if (val == null)
                                                    {
                                                        continue;
                                                    }

                                                    filterBuilder.AppendFilter(prop.Mapping.FullyQualifiedPropertyName, prop.Mapping.DataType, val, op == "notin" ? "NE" : "EQ");
                                                }
                                            }
                                            else if (prop.InValues is System.Collections.IEnumerable enumerable)
                                            {
                                                foreach (var val in enumerable)
                                                {
                                                    if (val == null)
                                                    {
                                                        continue;
                                                    }

                                                    filterBuilder.AppendFilter(prop.Mapping.FullyQualifiedPropertyName, prop.Mapping.DataType, val, op == "notin" ? "NE" : "EQ");
                                                }
                                            }

                                            if(filterBuilder.Count > 0)
                                            {
                                                andBuilder.AppendFilter(filterBuilder);
                                            }
                                            else
                                            {
                                                andBuilder.AppendFilter("", "", null, "NEVER");
                                            }
                                        }
                                        else
                                        {
                                            andBuilder.AppendFilter("", "", null, "NEVER");
                                        }
                                    }
                                    // Without this if, the whereclause would contain "Subject eq null" and als "Subject ne null"
                                    else if (prop.SearchOperator.ToLower() == "isnull" || prop.SearchOperator.ToLower() == "isnotnull")
                                    {
                                        // Null-check operators are passed through unchanged with
                                        // no value. The data type comes from the base mapping.
                                        andBuilder.AppendFilter(prop.Mapping.FullyQualifiedPropertyName, prop.Base.Mapping.DataType, null, prop.SearchOperator);
                                    }
                                    else
                                    {
                                        // Other operators need a non-empty value. The switch
                                        // chooses a case by the business mapping's data type,
                                        // while each predicate carries the base mapping's data
                                        // type.
                                        if (prop.Base.Value != null && prop.Base.ValueToString != "")
                                        {
                                            switch (prop.Mapping.DataType)
                                            {
                                                // Values are parsed to int, and text that does not
                                                // parse becomes 0: "12" gives 12 and "abc" gives 0.
                                                // For BETWEEN and NOTBETWEEN the range end is parsed
                                                // the same way.
                                                case "int":

                                                    int propValue = 0;

                                                    int.TryParse(prop.Base.ValueToString, out propValue);

                                                    if (prop.SearchOperator.ToLower() == "between" || prop.SearchOperator.ToLower() == "notbetween")
                                                    {
                                                        int propEndValue = propValue;

                                                        int.TryParse(prop.SearchRangeEndValueToString, out propEndValue);

                                                        andBuilder.AppendFilter(prop.Mapping.FullyQualifiedPropertyName, prop.Base.Mapping.DataType, propValue, propEndValue, prop.SearchOperator);
                                                    }
                                                    else
                                                    {
                                                        andBuilder.AppendFilter(prop.Mapping.FullyQualifiedPropertyName, prop.Base.Mapping.DataType, propValue, prop.SearchOperator);
                                                    }
                                                    break;


                                                // Date and time values are passed on as the stored
                                                // objects, and for ranges the end value object is
                                                // passed as well, not its text.
                                                case "date":
                                                case "time":
                                                case "datetime":
                                                    if (prop.SearchOperator.ToLower() == "between" || prop.SearchOperator.ToLower() == "notbetween")
                                                    {
                                                        andBuilder.AppendFilter(prop.Mapping.FullyQualifiedPropertyName, prop.Base.Mapping.DataType, prop.Base.Value, prop.SearchRangeEndValue, prop.SearchOperator);
                                                    }
                                                    else
                                                    {
                                                        andBuilder.AppendFilter(prop.Mapping.FullyQualifiedPropertyName, prop.Base.Mapping.DataType, prop.Base.Value, prop.SearchOperator);
                                                    }
                                                    break;



                                                // Other types pass the stored value. For ranges the
                                                // end value is passed as its string form.
                                                default:
                                                    if (prop.SearchOperator.ToLower() == "between" || prop.SearchOperator.ToLower() == "notbetween")
                                                    {
                                                        andBuilder.AppendFilter(
                                                            prop.Mapping.FullyQualifiedPropertyName,
                                                            prop.Base.Mapping.DataType, 
                                                            prop.Base.Value, 
                                                            prop.SearchRangeEndValueToString, 
                                                            prop.SearchOperator);
                                                    }
                                                    else
                                                    {

                                                        // For a property treated as boolean, the stored text
                                                        // is compared with BooleanTrueValue. With
                                                        // BooleanTrueValue "Y", "Y" filters on true and any
                                                        // other value filters on false.
                                                        if (prop.Base.Mapping.TreatAsBoolean)
                                                        {
                                                            if (prop.Base.ValueToString == prop.Base.Mapping.BooleanTrueValue)
                                                            {
                                                                andBuilder.AppendFilter(
                                                                    prop.Mapping.FullyQualifiedPropertyName,
                                                                    "boolean", 
                                                                    true, 
                                                                    prop.SearchOperator);
                                                            }
                                                            else
                                                            {
                                                                andBuilder.AppendFilter(
                                                                    prop.Mapping.FullyQualifiedPropertyName,
                                                                    "boolean", 
                                                                    false, 
                                                                    prop.SearchOperator);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            andBuilder.AppendFilter(
                                                                prop.Mapping.FullyQualifiedPropertyName,
                                                                prop.Base.Mapping.DataType, 
                                                                prop.Base.Value, 
                                                                prop.SearchOperator);
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }

                            // Each configured Where append is looked up by property name in this
                            // list's configuration and added to safetyFilterAndBuilder, the group
                            // that is ORed with the exceptions. A name that is missing from the
                            // mappings throws and ends in the general catch.
                            if (this.ListConfiguration.Domains.OData.QueryExtensions != null)
                            {
                                foreach (Silver.Configuration.OData.BusinessEntityListQueryExtensionsWhereAppend beqew in this.ListConfiguration.Domains.OData.QueryExtensions.Where.Appends)
                                {
                                        string fullyQualifiedPropertyName = this.Configuration.PropertyMappings.Find(p => p.PropertyName == beqew.PropertyName).FullyQualifiedPropertyName;
                                        safetyFilterAndBuilder.AppendFilter(fullyQualifiedPropertyName, beqew.DataType, beqew.PropertyValue, beqew.Operator);
                                }
                            }


                            // Each signature property must resolve to a non-empty value through a
                            // security property, a constant or a remainder, tried in that order
                            // with the first match winning. A missing or empty value is recorded
                            // as an error and no predicate is added for it.
                            foreach (BusinessEntityProperty prop in searchEntity.Properties)
                            {
                                if (prop.Mapping.Source != null)
                                {
                                    if (prop.Mapping.Source.IsSignature)
                                    {
                                        ValueEvaluator ev = new ValueEvaluator(evaluatorContext, "BusinessEntityList.GetEntities (Signature OData): ");
                                        if (ev.EvaluateSecurityProperty(prop.Mapping.Source.Identifier) ||
                                            ev.EvaluateConstant(prop.Mapping.Source.Identifier, prop) ||
                                            ev.EvaluateRemainder(prop.Mapping.Source.Identifier, prop))
                                        {
                                            if (ev.Errors.Count == 0)
                                            {
                                                if (ev.ValueToString.Length > 0)
                                                {
                                                    signatureAndBuilder.AppendFilter(
                                                        prop.Mapping.FullyQualifiedPropertyName,
                                                        prop.Mapping.DataType,
                                                        ev.Value,
                                                        prop.SearchOperator);
                                                }
                                                else
                                                {
                                                    errors.Add(new Core.Error("BusinessEntityList.GetEntities: Empty Signature value"));
                                                }
                                            }
                                            else
                                            {
                                                errors.AddRange(ev.Errors);
                                            }
                                        }
                                        else
                                        {
                                            errors.Add(new Core.Error("BusinessEntityList.GetEntities: Missing Signature value"));
                                        }
                                    }
                                }
                            }

                            if (preCheckresult == PreCheckResults.Filtered)
                            {
                                // Each filter names its property as Base.Property, and only the
                                // first two dot-separated parts are used. Any error recorded so
                                // far in this call stops the filter from being added, including
                                // errors from earlier steps.
                                List<BusinessEntitySecurityFilter> filterItems = entitySecurity.SecurityFilters;

                                if (filterItems.Count > 0)
                                {
                                    foreach (BusinessEntitySecurityFilter bf in filterItems)
                                    {
                                        Silver.BusinessEntities.OData.BuilderBase securityFilterBuilder;

                                        // A filter marked OverruleExceptions, or any filter when
                                        // there are no exceptions at all, goes to overrulingFilterAndBuilder and
                                        // always applies. The other filters go to the safety group
                                        // that an exception can bypass.
                                        if (bf.OverruleExceptions || entitySecurity.SecurityExceptions.Count == 0)
                                            securityFilterBuilder = overrulingFilterAndBuilder;
                                        else
                                            securityFilterBuilder = safetyFilterAndBuilder;


                                        if (bf.BusinessEntityProperty.Contains("."))
                                        {
                                            string[] name = bf.BusinessEntityProperty.Split('.');
                                            string b_entity = name[0].Trim();
                                            string prop_name = name[1].Trim();

                                            BusinessEntityProperty busiProp = searchEntity.FindBusinessEntityProperty(b_entity, prop_name);

                                            if (busiProp != null)
                                            {
                                                List<object> filterValues = new List<object>();

                                                // IN filters with a look-up configuration take their
                                                // values from the first column of a look-up data set
                                                // with exactly one table, and any other shape gives
                                                // no values. Other filters evaluate each configured
                                                // value as a constant, a security property or a
                                                // remainder, in that order.
                                                if (bf.Operator.ToUpper() == "IN" && bf.InLookUpConfiguration != null)
                                                {
                                                    DataSet ds = lookUpDataObject.RetrieveDataSet(bf.InLookUpConfiguration, true);

                                                    if (ds != null)
                                                    {
                                                        if (ds.Tables.Count == 1)
                                                        {
                                                            foreach (DataRow row in ds.Tables[0].Rows)
                                                            {
                                                                filterValues.Add(row.ItemArray[0]);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    foreach (Silver.Configuration.BusinessEntitySecurityFilterValue filterValue in bf.FilterValues)
                                                    {
                                                        ValueEvaluator ev = new ValueEvaluator(evaluatorContext, "BusinessEntityList.GetEntities (OData Filter): ");
                                                        bool preresult = false;
                                                        if (ev.EvaluateConstant(filterValue.Value, busiProp) ||
                                                            ev.EvaluateSecurityProperty(filterValue.Value) ||
                                                            ev.EvaluateRemainder(filterValue.Value))
                                                        {
                                                            if (ev.Errors.Count == 0)
                                                            {
                                                                filterValues.Add(ev.Value);
                                                            }
                                                            else
                                                            {
                                                                errors.AddRange(ev.Errors);
                                                            }
                                                            preresult = true;
                                                        }
                                                        if (!preresult)
                                                        {
                                                            errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + bf.Name + "]: Value [" + filterValue.Value + "] missing keyword"));
                                                        }
                                                    }
                                                }
                                                if (errors.Count == 0)
                                                {
                                                    switch (bf.Operator.ToUpper())
                                                    {
                                                        // An empty IN list from a look-up means there are no
                                                        // allowed values, so a NEVER predicate hides every
                                                        // record. An empty list without a look-up is
                                                        // recorded as an error.
                                                        case "IN":
                                                            if (filterValues.Count > 0)
                                                            {
                                                                Silver.BusinessEntities.OData.OrBuilder orBuilder = new Silver.BusinessEntities.OData.OrBuilder();
                                                                foreach (object val in filterValues)
                                                                {
                                                                    orBuilder.AppendFilter(busiProp.Mapping.FullyQualifiedPropertyName, busiProp.Mapping.DataType,
                                                                        val, "EQ");
                                                                }

                                                                securityFilterBuilder.AppendFilter(orBuilder);
                                                            }
                                                            else
                                                            {
                                                                if (bf.InLookUpConfiguration != null)
                                                                {
                                                                    securityFilterBuilder.AppendFilter(new Silver.BusinessEntities.OData.FilterPredicate("", "", "", "NEVER", 4));
                                                                }
                                                                else
                                                                {
                                                                    errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + bf.Name + "]: One or more values expected"));
                                                                }
                                                            }
                                                            break;
                                                        // Range operators need exactly two values. For
                                                        // example, BETWEEN with a single configured value
                                                        // records an error and adds no predicate.
                                                        case "BETWEEN":
                                                        case "NOTBETWEEN":
                                                            if (filterValues.Count == 2)
                                                            {
                                                                securityFilterBuilder.AppendFilter(busiProp.Mapping.FullyQualifiedPropertyName,
                                                                    busiProp.Mapping.DataType, filterValues[0], filterValues[1], bf.Operator);
                                                            }
                                                            else
                                                            {
                                                                errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + bf.Name + "]: Expected two values"));
                                                            }
                                                            break;
                                                        // Every other operator needs exactly one value. An
                                                        // EQ filter with two configured values records an
                                                        // error.
                                                        default:
                                                            if (filterValues.Count == 1)
                                                            {
                                                                securityFilterBuilder.AppendFilter(busiProp.Mapping.FullyQualifiedPropertyName,
                                                                    busiProp.Mapping.DataType, filterValues[0], bf.Operator);
                                                            }
                                                            else
                                                            {
                                                                errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + bf.Name + "]: Exected single value"));
                                                            }
                                                            break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + bf.Name + "]: Property [" +
                                                    bf.BusinessEntityProperty + "] not found in [" + searchEntity.Configuration.Name + "]"));
                                            }
                                        }
                                        else
                                        {
                                            errors.Add(new Core.Error("Filter property specification must be fullyQualified [BaseEntity.PropertyName]"));
                                        }
                                    }
                                    // Exceptions go into exceptionsFilterOrBuilder, so matching
                                    // any one of them lets a record past the filters in the safety
                                    // group. An IN exception with no values adds nothing.
                                    foreach (BusinessEntitySecurityException securityException in entitySecurity.SecurityExceptions)
                                    {
                                        if (securityException.BusinessEntityProperty.Contains("."))
                                        {
                                            string[] name = securityException.BusinessEntityProperty.Split('.');
                                            string b_entity = name[0].Trim();
                                            string prop_name = name[1].Trim();

                                            BusinessEntityProperty busiProp = searchEntity.FindBusinessEntityProperty(b_entity, prop_name);

                                            if (busiProp != null)
                                            {
                                                List<object> exceptions = new List<object>();

                                                if (securityException.Operator.ToUpper() == "IN" && securityException.InLookUpConfiguration != null)
                                                {
                                                    DataSet ds = lookUpDataObject.RetrieveDataSet(securityException.InLookUpConfiguration, true);

                                                    if (ds != null)
                                                    {
                                                        if (ds.Tables.Count == 1)
                                                        {
                                                            foreach (DataRow row in ds.Tables[0].Rows)
                                                            {
                                                                exceptions.Add(row.ItemArray[0]);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    foreach (BusinessEntitySecurityExceptionValue exceptionValue in securityException.ExceptionValues)
                                                    {
                                                        ValueEvaluator ev = new ValueEvaluator(evaluatorContext, "BusinessEntityList.GetEntities (OData Exeception): ");
                                                        bool preresult = false;
                                                        if (ev.EvaluateConstant(exceptionValue.Value, busiProp) ||
                                                            ev.EvaluateSecurityProperty(exceptionValue.Value) ||
                                                            ev.EvaluateRemainder(exceptionValue.Value))
                                                        {
                                                            if (ev.Errors.Count == 0)
                                                            {
                                                                exceptions.Add(ev.Value);
                                                            }
                                                            else
                                                            {
                                                                errors.AddRange(ev.Errors);
                                                            }
                                                            preresult = true;
                                                        }
                                                        if (!preresult)
                                                        {
                                                            errors.Add(new Core.Error("BusinessEntitySecurityException [" + securityException.Name + "]: Value [" + exceptionValue.Value + "] missing keyword"));
                                                        }
                                                    }
                                                }
                                                if (errors.Count == 0)
                                                {
                                                    switch (securityException.Operator.ToUpper())
                                                    {
                                                        case "IN":
                                                            {
                                                                foreach (object exc in exceptions)
                                                                {
                                                                    exceptionsFilterOrBuilder.AppendFilter(busiProp.Mapping.FullyQualifiedPropertyName, busiProp.Mapping.DataType,
                                                                        exc, "EQ");
                                                                }
                                                            }
                                                            break;
                                                        case "BETWEEN":
                                                        case "NOTBETWEEN":
                                                            if (exceptions.Count == 2)
                                                            {
                                                                exceptionsFilterOrBuilder.AppendFilter(busiProp.Mapping.FullyQualifiedPropertyName,
                                                                    busiProp.Mapping.DataType, exceptions[0], exceptions[1], securityException.Operator);
                                                            }
                                                            else
                                                            {
                                                                errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + securityException.Name + "]: Expected two values"));
                                                            }
                                                            break;
                                                        default:
                                                            if (exceptions.Count == 1)
                                                            {
                                                                exceptionsFilterOrBuilder.AppendFilter(busiProp.Mapping.FullyQualifiedPropertyName,
                                                                    busiProp.Mapping.DataType, exceptions[0], securityException.Operator);
                                                            }
                                                            else
                                                            {
                                                                errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + securityException.Name + "]: Expected single value"));
                                                            }
                                                            break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("BusinessEntitySecurityException [" + securityException.Name + "]: Property [" +
                                                    securityException.BusinessEntityProperty + "] not found in [" + searchEntity.Configuration.Name + "]"));
                                            }
                                        }
                                        else
                                        {
                                            errors.Add(new Core.Error("Exception property specification must be fullyQualified [BaseEntityName.PropertyName]"));
                                        }
                                    }
                                }
                                else
                                {
                                    // A Filtered result without any filter items adds NEVER to the
                                    // group that always applies, so the request returns nothing.
                                    overrulingFilterAndBuilder.AppendFilter(new Silver.BusinessEntities.OData.FilterPredicate("", "", "", "NEVER", 4));
                                }
                            }

                            // Each constraint filters its property by the value from the first
                            // evaluator that matches: constant, security property, business entity
                            // property, then a basement call from the value or from its basement
                            // call text. When none matches, the configured value is used
                            // literally.
                            if (silverCopyActionConstraints != null)
                            {
                                foreach (SilverCopyActionConstraint sca in silverCopyActionConstraints)
                                {
                                    BusinessEntityProperty bep = searchEntity.FindBusinessEntityProperty(sca.PropertyName);
                                    if (bep != null)
                                    {
                                        ValueEvaluator ev = new ValueEvaluator(evaluatorContext, "BusinessEntityList.GetEntities: ");
                                        if (ev.EvaluateConstant(sca.PropertyValue) ||
                                            ev.EvaluateSecurityProperty(sca.PropertyValue) ||
                                            ev.EvaluateBusinessEntityProperty(sca.PropertyValue) ||
                                            ev.EvaluateBasementCall(sca.PropertyValue, sca.BasementDomain, sca.BasementDomainIdentifier) ||
                                            ev.EvaluateBasementCall(sca.PropertyValueBasementCall, sca.BasementDomain, sca.BasementDomainIdentifier))
                                        {
                                            if (ev.Errors.Count == 0)
                                                copyActionConstraintsAndBuilder.AppendFilter(bep.Mapping.FullyQualifiedPropertyName,
                                                        sca.DataType, ev.Value,
                                                        sca.Operator);
                                            else
                                                errors.AddRange(ev.Errors);
                                        }
                                        else
                                            copyActionConstraintsAndBuilder.AppendFilter(bep.Mapping.FullyQualifiedPropertyName, sca.DataType, sca.PropertyValue, sca.Operator);
                                    }
                                    else
                                    {
                                        // A constraint whose property is not on the search entity
                                        // adds no predicate and records an error.
                                        errors.Add(new Core.Error($"SilverCopyActionContraint property [{sca.PropertyName}] can not be found "));
                                    }
                                }
                            }

                            // Runtime sort fields come first, in property order. Configured order
                            // fields not already used follow, and the key is added last,
                            // ascending, unless it is already sorted, so rows with equal sort
                            // values still come in a fixed order.
                            List<BusinessEntityProperty> orderBys = searchEntity.Properties.FindAll(p => p.RuntimeOrderFieldActive);
                            foreach (BusinessEntityProperty orderProp in orderBys)
                            {
                                qb.AppendOrderBy(orderProp.Mapping.FullyQualifiedPropertyName, orderProp.RuntimeOrderDirectionString);
                            }
                            OrderPropertyDefaultSortOrder propOrder = OrderPropertyDefaultSortOrder.ASC;

                            if (0 < orderBys.Count)
                                propOrder = orderBys[0].RuntimeOrderDirection;
                            foreach (BusinessEntityProperty prop in searchEntity.Properties)
                            {
                                if (prop.Mapping.Order.OrderField && !orderBys.Contains(prop))
                                    qb.AppendOrderBy(prop.Mapping.FullyQualifiedPropertyName, prop.RuntimeOrderDirectionString);
                            }
                            BusinessEntityProperty keyProperty = searchEntity.KeyProperty;
                            if (keyProperty != null && !orderBys.Contains(keyProperty) && !keyProperty.Mapping.Order.OrderField)
                            {
                                qb.AppendOrderBy(keyProperty.Mapping.FullyQualifiedPropertyName, "ASC");
                            }
                            // The count is requested with the same filters before skip and top are
                            // set, and Count is switched off again so that the page request does
                            // not ask for it. Service errors are copied, and the call ends with an
                            // empty list.
                            qb.Count = true;

                            ODataWebClientService oDataWebClientService = new ODataWebClientService(userAccessToken, webClientExceptionHandler);
                            oDataWebClientService.ContentType = "text/plain";

                            selectCount = oDataWebClientService.ReadCount(qb.Request());
                            qb.Count = false;
                            if (oDataWebClientService.Errors.Count > 0)
                            {
                                errors.AddRange(oDataWebClientService.Errors);
                                return;
                            }

                            // Negative start rows count as 0. With start row 20 and page size 10,
                            // the request skips 20 records and returns at most 10.
                            qb.SkipRows = Math.Max(startRowIndex, 0);
                            qb.TopRows = maxBatchSize;

                            if (trace)
                                System.IO.File.AppendAllText(logFileName, 
                                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " OData Request was constructed for GetEntities" + Environment.NewLine);
                            
                            // Cleared again just before rows are mapped, so the page holds only
                            // items from this request.
                            Clear();

                            // The OData name of the primary key property of the Main mapping.
                            // Every response row is read by this name.
                            keyODataPropertyName = (searchEntity.Configuration.BaseEntityMappings.Find(p => p.Behaviour == "Main")).BaseEntity.PropertyMappings.Find(o => o.PrimaryKey).Domains.OData.PropertyName;

                            List<Dictionary<string, System.Object>> response = null;
                            // The full request URI text is the cache key, so any change in filter,
                            // order, skip or top misses the cache.
                            string query = qb.Request().ToString();

                            SilverDataObjectCache dataObjectCache = null;
                            SilverDataObjectCacheItem dataObjectCacheItem = null;

                            if (dataObjectCacheController != null)
                            {
                                if (trace)
                                    System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " DataObjectCacheController Found" + Environment.NewLine);

                                // The cache is chosen by the main base entity's domain identifier.
                                // Without a controller or a matching cache, every call reads from
                                // the service.
                                dataObjectCache = dataObjectCacheController.GetCache(mainDomainIdentifier);
                                if (dataObjectCache != null)
                                {
                                    if (trace)
                                        System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " DataObjectCache found for " + mainDomainIdentifier + Environment.NewLine);

                                    dataObjectCacheItem = dataObjectCache.Get(query);
                                }
                            }
                            // A cached response is reused as it is. Otherwise the page is read
                            // with errors reported, and a non-null result is cached under the same
                            // URI text.
                            if (dataObjectCacheItem != null)
                            {
                                if (trace)
                                    System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " Use DataObjectCache" + Environment.NewLine);

                                response = (List<Dictionary<string, object>>)dataObjectCacheItem.Data;
                            }
                            else
                            {
                                response = GetEntitiesDictionaryList(qb, userAccessToken, maxBatchSize, true);
                                if (trace)
                                    System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " Use DataObject from GetEntitiesDictionaryList" + Environment.NewLine);

                                if (dataObjectCache != null)
                                    if (response != null)
                                    {
                                        dataObjectCache.Add(new SilverDataObjectCacheItem(query, response));
                                        if (trace)
                                            System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " DataObjectItem added to cache" + Environment.NewLine);

                                    }

                            }


                            if (response != null)
                            {
                                if (trace)
                                    System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " Handle DictionaryList at StartRowIndex " + startRowIndex.ToString() + Environment.NewLine);

                                int pageItemCount = 0;
                                int rowIndex = 0;

                                // A template entity is built once and prepared for edit. It
                                // supplies the main base entity, its business object and the
                                // retrieve builder, and it is also the entity passed to DoMapping
                                // for every key.
                                IBusinessEntity businessEntity = InstantiateBusinessEntity(searchEntity);
                                businessEntity.PrepareFetch(EditModes.Edit);

                                IBaseEntity mainBe = businessEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");
                                ISilverBusinessObject boMainBaseEntity = businessEntity.GetBusinessObject(mainBe.Configuration.Name, mainBe.Configuration.BaseEntity.Domain, businessObjects);
                                string serviceRoot = boMainBaseEntity.Configuration.Domains.OData.ServiceRootURL;
                                // In beta mode, Beta is inserted after v1/, so .../v1/ becomes
                                // .../v1/Beta/, unless the root already contains Beta/.
                                if (mainBe.Configuration.BaseEntity.Domains.OData.BetaMode && !serviceRoot.Contains("Beta/"))
                                    serviceRoot = serviceRoot.Replace("v1/", "v1/Beta/");
                                SilverODataRetrieveBuilder qbBackGroundMapping = new SilverODataRetrieveBuilder(serviceRoot, boMainBaseEntity.Configuration.Domains.OData.ResourcePath);
                                // The retrieve URI of the main base entity is the first part of
                                // every per-key cache entry written below.
                                Uri retrieveUri = qbBackGroundMapping.Request(mainBe, businessEntity);
                                string baseQuery = retrieveUri.ToString();

                                // Missing rows are fetched in groups of at most 10, or fewer when
                                // the page is smaller.
                                int backGroundMappingMaxSize = Math.Min(maxBatchSize, 10);

                                List<object> keys = new List<object>();
                                List<object> subkeys = new List<object>();
                                // Only the first maxBatchSize rows are used. Every key goes to
                                // keys. Only keys without a cache entry for baseQuery also go to
                                // subkeys, and only when a data object cache exists.
                                foreach (Dictionary<string, System.Object> attributes in response.Take(maxBatchSize))
                                {
                                    rowIndex++;
                                    string key = attributes[keyODataPropertyName].ToString();

                                    if (trace)
                                        System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " Handle DictionaryRow " + rowIndex + Environment.NewLine);

                                    keys.Add(key);
                                    if (dataObjectCache != null)
                                    {
                                        if (!dataObjectCache.Contains(baseQuery, key))
                                        {
                                            subkeys.Add(key);
                                        }
                                    }
                                    // A group is flushed on the last row, at maxBatchSize rows, or
                                    // when subkeys reaches the group size. For example, 25
                                    // uncached rows flush after rows 10, 20 and 25. Without a
                                    // cache, only the last row triggers a flush.
                                    if (rowIndex >= response.Count || rowIndex >= maxBatchSize || subkeys.Count == backGroundMappingMaxSize)
                                    {
                                        //construct retrieve request for rows
                                        if (subkeys.Count > 0)
                                        {
                                            qbBackGroundMapping.Request(mainBe, businessEntity, subkeys);
                                            if (trace)
                                                System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " OData request was created to retrieve list of " + subkeys.Count + " keys" + Environment.NewLine);

                                            // Missing rows are read in one request for the group,
                                            // with errors not reported. Each returned row is
                                            // cached on its own, wrapped in a one-element list,
                                            // under baseQuery and its own key. subkeys is filled
                                            // only when a cache exists, so this Add always has
                                            // one.
                                            List<Dictionary<string, System.Object>> rows = GetEntitiesDictionaryList(qbBackGroundMapping, userAccessToken, subkeys.Count, false);

                                            if (trace)
                                                System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " OData request received and caches list of " + (rows?.Count ?? 0) + " records" + Environment.NewLine);

                                            foreach (Dictionary<string, System.Object> row in rows ?? new List<Dictionary<string, object>>())
                                            {
                                                List<Dictionary<string, System.Object>> wrapper = new List<Dictionary<string, object>>();
                                                wrapper.Add(row);
                                                dataObjectCache.Add(new SilverDataObjectCacheItem(baseQuery, row[keyODataPropertyName].ToString(), wrapper));
                                            }
                                            subkeys.Clear();
                                        }
                                        //construct datamapping request for rows
                                        if (keys.Count > 0)
                                        {
                                            if (trace)
                                                System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " OData needs to fetch " + keys.Count + " records" + Environment.NewLine);

                                            // Every buffered key, cached or not, is turned into an
                                            // item by DoMapping in row order. A failed mapping is
                                            // only traced and the loop goes on, and pageItemCount
                                            // counts only the successful ones.
                                            foreach (object keyValue in keys)
                                            {
                                                if (trace)
                                                    System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " DoMapping for row " + (Count + 1) + Environment.NewLine);

                                                if (DoMapping(pageItemCount, keyValue.ToString(), businessEntity, businessObjects))
                                                {
                                                    pageItemCount++;

                                                }
                                                else
                                                {
                                                    if (trace)
                                                        System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " DoMapping failed" + Environment.NewLine);
                                                }
                                            }
                                            keys.Clear();
                                        }
                                    }
                                }

                                if (trace)
                                    System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " All DictionaryRows were Handled" + Environment.NewLine);

                            }

                            // With start row 25, page size 10 and 42 matches: pageIndex = 25/10+1
                            // = 3 and pageCount = (42+9)/10 = 5, or 3 when maxPages is 3.
                            pageIndex = Math.Max(startRowIndex, 0) / maxBatchSize + 1;
                            pageCount = (selectCount + maxBatchSize - 1) / maxBatchSize;
                            if (maxPages > 0)
                            {
                                pageCount = Math.Min(pageCount, maxPages);
                            }
                            this.pageSize = maxBatchSize;



                        }

                        if (trace)
                            System.IO.File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " Stop" + Environment.NewLine + Environment.NewLine);

                        if (trace)
                            System.IO.File.AppendAllText(logFileName, "Duration: " + (DateTime.Now - oDTStart).Seconds + "." + (DateTime.Now - oDTStart).Milliseconds + " milliseconds");

                    }
                    // SQL branch. Table qualifiers are built for every base entity, and a SELECT
                    // of the key columns is assembled with joins and WHERE groups. The count query
                    // gives selectCount, and each page row becomes an item through DoMapping on
                    // its key value. OleDB and ESE differ only in where provider type, connection
                    // string and table name come from.
                    if (baseEntityConfiguration.Domain == "OleDB" || baseEntityConfiguration.Domain == "ESE")
                    {
                        string domain;
                        string connectionString;
                        string queryTableName;
                        if (baseEntityConfiguration.Domain == "OleDB")
                        {
                            domain = baseEntityConfiguration.Domains.OleDB.Type;
                            connectionString = baseEntityConfiguration.Domains.OleDB.ConnectionString;
                            queryTableName = baseEntityConfiguration.Domains.OleDB.DataTableName;
                        }
                        else // ESE
                        {
                            domain = baseEntityConfiguration.Domains.ESE.OleDBType;
                            connectionString = baseEntityConfiguration.Domains.ESE.OleDBConnectionString;
                            queryTableName = baseEntityConfiguration.Domains.ESE.DataTableName;
                        }

                        // The builder is created for the provider type of the main source, and the
                        // SQL dialect used below follows that type.
                        SilverQueryBuilder qb = new SilverQueryBuilder(domain);
                        Dictionary<string, SQLQualifiers> serverTableQualifiers = new Dictionary<string, SQLQualifiers>();
                        Dictionary<string, SQLQualifiers> tableQualifiers = new Dictionary<string, SQLQualifiers>();
                        ValueEvaluatorContext evaluatorContext = new ValueEvaluatorContext(searchEntity);


                        string domainIdentifier = mainBaseEntity.Configuration.Name;
                        string mainTableName = queryTableName;

                        SQLQualifiers mainBaseEntityServerTableNameQualifier;

                        // One qualifier for each OleDB domain property, keyed by its identifier
                        // and carrying database name and collation. The database collation is used
                        // when it is set; otherwise the server collation is used.
                        foreach (SilverDomainPropertiesBase domainProperty in
                            dataFetchStrategyComponents.DomainProperties.FindAll(p => p.BaseDomain == "OleDB"))
                        {
                            SilverOleDBProperties silverOleDBProperties = (SilverOleDBProperties)domainProperty;

                            SQLQualifiers serverTableNameQualifier = new SQLQualifiers();
                            serverTableNameQualifier.ServerName = "";
                            serverTableNameQualifier.DatabaseName = silverOleDBProperties.DatabaseName;
                            serverTableNameQualifier.Collation = silverOleDBProperties.DatabaseCollation.Length > 0 ?
                                silverOleDBProperties.DatabaseCollation : silverOleDBProperties.ServerCollation;

                            serverTableQualifiers.Add(silverOleDBProperties.Identifier, serverTableNameQualifier);
                        }
                        // Table qualifiers are keyed by base entity name. Database and collation
                        // are copied only when more than one server qualifier exists, so with a
                        // single database tables are qualified by schema, table and alias only. An
                        // empty alias falls back to the mapping name.
                        foreach (BaseEntityConfigurationMapping beconf in dataFetchStrategyComponents.BaseEntityMappings)
                        {
                            SQLQualifiers tableNameQualifier = new SQLQualifiers();

                            if (beconf.BaseEntity.Domain == "OleDB")
                            {
                                if (serverTableQualifiers.Count > 1)
                                {
                                    if (serverTableQualifiers.ContainsKey(beconf.BaseEntity.Domains.OleDB.OleDBIdentifier))
                                    {
                                        tableNameQualifier.Copy(serverTableQualifiers[beconf.BaseEntity.Domains.OleDB.OleDBIdentifier]);
                                    }
                                }
                                
                                tableNameQualifier.SchemaName = beconf.BaseEntity.Domains.OleDB.Schema;
                                tableNameQualifier.TableName = beconf.BaseEntity.Domains.OleDB.DataTableName;
                                tableNameQualifier.TableAlias = beconf.BaseEntity.Domains.OleDB.Alias;
                            }
                            else
                            {
                                if (serverTableQualifiers.Count > 1)
                                {
                                    if (serverTableQualifiers.ContainsKey(beconf.BaseEntity.Domains.ESE.Identifier))
                                    {
                                        tableNameQualifier.Copy(serverTableQualifiers[beconf.BaseEntity.Domains.ESE.Identifier]);
                                    }
                                }

                                tableNameQualifier.SchemaName = beconf.BaseEntity.Domains.ESE.Schema;
                                tableNameQualifier.TableName = beconf.BaseEntity.Domains.ESE.DataTableName;

                                tableNameQualifier.TableAlias = beconf.BaseEntity.Domains.ESE.Alias;
                            }
                            if (tableNameQualifier.TableAlias.Length == 0)
                            {
                                tableNameQualifier.TableAlias = beconf.Name;
                            }
                            tableQualifiers.Add(beconf.BaseEntity.Name, tableNameQualifier);
                        }

                        // The main base entity's qualifier is looked up by its mapping name and is
                        // used as the FROM table and as the fallback for join qualifiers.
                        mainBaseEntityServerTableNameQualifier = tableQualifiers[domainIdentifier];

                        BusinessEntityList.DomainHelper domainHelper = new DomainHelper(searchEntity.Configuration, tableQualifiers);

                        // Key part columns are used to read the key back from each result row:
                        // qualified names for SQLBASE sources and plain column names otherwise.
                        List<string> pkProps = new List<string>();
                        foreach (BusinessEntityProperty sbep in searchEntity.KeyPartProperties) //KeyParts
                        {
                            if (baseEntityConfiguration.Domain == "OleDB")
                            {
                                if (qb.OleDBType == OLEDBTYPES.SQLBASE)
                                {
                                    pkProps.Add(domainHelper.QualifyColumnName(sbep, qb));
                                }
                                else
                                {
                                    pkProps.Add(domainHelper.DataColumnName(sbep));
                                }
                            }
                            else // ESE
                            {
                                pkProps.Add(domainHelper.DataColumnName(sbep));
                            }
                        }
                        // Only base entities that the fetch strategy maps take part. The key parts
                        // are selected while handling the Main base entity, and FROM and JOIN
                        // follow the composition of the search entity.
                        foreach (IBaseEntity be in searchEntity.BaseEntities.FindAll(p => dataFetchStrategyComponents.FindBaseEntityMapping(p.Configuration.Name) != null))
                        {
                            SQLQualifiers beNameQualifier = tableQualifiers[be.Configuration.BaseEntity.Name];
                            if (be.Configuration.Behaviour == "Main")
                            {
                                foreach (BusinessEntityProperty pkProp in searchEntity.KeyPartProperties) //KeyParts
                                {
                                    qb.AppendSelect(domainHelper.QualifyColumnName(pkProp, qb));
                                }
                            }
                            // A single-entity composition puts every participating table in FROM
                            // with its alias.
                            if (searchEntity.Configuration.Composition == "SingleEntity")
                            {
                                qb.AppendFrom(
                                    qb.SQLNameQualifier.QualifyTableName(beNameQualifier),
                                    qb.SQLNameQualifier.QualifyTableName(beNameQualifier.TableAlias));
                            }
                            // The main table is the FROM table. A synced base entity is joined on
                            // every foreign key segment that names a synch master property,
                            // pairing its column with the master's column. When the two tables'
                            // collations differ, the join carries the child table's collation.
                            if (searchEntity.Configuration.Composition == "SynchedEntity")
                            {
                                IBaseEntity synchedMainBaseEntity = searchEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");
                                IBaseEntity syncedEntity = searchEntity.BaseEntities.Find(p => p.Configuration.BehaviourIsSynced);

                                if (be.Configuration.Behaviour == "Main")
                                {
                                    qb.AppendFrom(qb.SQLNameQualifier.QualifyTableName(mainBaseEntityServerTableNameQualifier),
                                        qb.SQLNameQualifier.QualifyTableName(beNameQualifier.TableAlias));
                                }

                                if (be.Configuration.BehaviourIsSynced)
                                {
                                    AndBuilder wb = new AndBuilder();

                                    string column;
                                    string parentColumn;

                                    SQLQualifiers joinTableQualifiers = new SQLQualifiers(
                                        tableQualifiers[be.Configuration.BaseEntity.Name],
                                        mainBaseEntityServerTableNameQualifier
                                        );


                                    foreach (BusinessEntityProperty fkProp in searchEntity.ForeignKeySegments)
                                    {
                                        if (fkProp.Base.Mapping.BaseEntityName == be.Configuration.Name)
                                        {
                                            if (fkProp.Mapping.SynchMasterPropertyName != "")
                                            {
                                                Silver.Configuration.BusinessEntityPropertyMapping parentMapping =
                                                    dataFetchStrategyComponents.FindPropertyMapping(fkProp.Mapping.SynchMasterPropertyName);

                                                SQLQualifiers joinParentTableQualifiers = new SQLQualifiers(tableQualifiers[parentMapping.Base.BaseEntityName],
                                                    mainBaseEntityServerTableNameQualifier);

                                                string joinCollation = joinTableQualifiers.Collation != joinParentTableQualifiers.Collation ? 
                                                    joinTableQualifiers.Collation : "";

                                                string dataColumnName = domainHelper.DataColumnName(fkProp);
                                                column = qb.SQLNameQualifier.QualifyColumnName(joinTableQualifiers, dataColumnName);
                                                string parentDataColumnName = domainHelper.DataColumnName(parentMapping);
                                                parentColumn = qb.SQLNameQualifier.QualifyColumnName(joinParentTableQualifiers, parentDataColumnName);

                                                wb.AppendWhere(new JoinPredicate(column, parentColumn, joinCollation));
                                            }
                                        }
                                    }

                                    qb.AppendJoin(qb.SQLNameQualifier.QualifyTableName(joinTableQualifiers, joinTableQualifiers.TableName),
                                        qb.SQLNameQualifier.QualifyTableName(joinTableQualifiers.TableAlias), wb);


                                }
                            }
                            // A linked composition adds only the main table, by its bare OleDB
                            // table name in brackets.
                            if (searchEntity.Configuration.Composition == "LinkedEntity")
                            {
                                IBaseEntity linkedMainBaseEntity = searchEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Main");
                                IBaseEntity linkBaseEntity = searchEntity.BaseEntities.Find(p => p.Configuration.Behaviour == "Link");
                                if (be.Configuration.Behaviour == "Main")
                                {
                                    string pk_property_name = be.Properties.Find(p => p.Mapping.PrimaryKey).Mapping.Domains.OleDB.DataColumnName;
                                    qb.AppendFrom("[" + be.Configuration.BaseEntity.Domains.OleDB.DataTableName + "]");
                                }
                            }
                        }

                        // Every list parameter is appended as a function table parameter, in
                        // collection order.
                        foreach (BusinessEntityProperty prop in parameters)
                        {
                            qb.AppendFunctionTableParameter(prop);
                        }

                        // WHERE groups, ANDed at top level in this order: signatures, filters that
                        // always apply, the overrulable-filter-or-exception group, query
                        // extensions, search criteria, and copy-action constraints.
                        AndBuilder signatureAndBuilder = new AndBuilder();
                        AndBuilder otherWhereAndBuilder = new AndBuilder();
                        AndBuilder copyActionConstraintsAndBuilder = new AndBuilder();
                        AndBuilder queryExtensionsAndBuilder = new AndBuilder();
                        AndBuilder safetyFilterAndBuilder = new AndBuilder();

                        OrBuilder exceptionsOrBuilder = new OrBuilder();
                        AndBuilder overrulableFilterAndBuilder = new AndBuilder();
                        OrBuilder exceptionsFilterOrBuilder = new OrBuilder();
                        exceptionsOrBuilder.AppendWhere(overrulableFilterAndBuilder);
                        exceptionsOrBuilder.AppendWhere(exceptionsFilterOrBuilder);

                        qb.AppendWhere(signatureAndBuilder);
                        qb.AppendWhere(safetyFilterAndBuilder);
                        qb.AppendWhere(exceptionsOrBuilder);
                        qb.AppendWhere(queryExtensionsAndBuilder);
                        qb.AppendWhere(otherWhereAndBuilder);
                        qb.AppendWhere(copyActionConstraintsAndBuilder);

                        // Unlike the OData branch, null IN entries are kept and sent as SQL
                        // values. ISNULL and ISNOTNULL pass the value check even without a value
                        // and then go through the type switch.
                        foreach (BusinessEntityProperty prop in searchEntity.Properties)
                        {
                            if (prop.Mapping.Type == "")
                            {
                                string op = prop.SearchOperator.ToLower();
                                if (op == "in" || op == "notin")
                                {
                                    if (prop.InValues != null)
                                    {
                                        string fieldName = domainHelper.QualifyColumnName(prop, qb);
                                        SQLValues sqlValues = new SQLValues();
                                        if (prop.InValues is IList<object> list)
                                        {
                                            sqlValues = new SQLValues();
                                            foreach (object val in list)
                                            {
                                                sqlValues.Add(new SQLValue(val, prop.Mapping.DataType));
                                            }
                                        }
                                        else if (prop.InValues is System.Collections.IEnumerable enumerable)
                                        {
                                            foreach (var val in enumerable)
                                            {
                                                sqlValues.Add(new SQLValue(val, prop.Mapping.DataType));
                                            }
                                        }
                                        otherWhereAndBuilder.AppendWhere(fieldName, prop.Mapping.DataType, sqlValues, prop.SearchOperator);
                                    }
                                    else
                                    {
                                        // A missing IN list adds a never-true predicate, so no row
                                        // matches.
                                        otherWhereAndBuilder.AppendWhere(new NeverPredicate());
                                    }
                                }
                                else
                                {
                                    if ((prop.Base.Value != null && prop.Base.ValueToString != "") || op == "isnull" || op == "isnotnull")
                                    {
                                        string fieldName = domainHelper.QualifyColumnName(prop, qb);

                                        switch (prop.Mapping.DataType)
                                        {
                                            // As in the OData branch, text that does not parse
                                            // becomes 0. This case passes the lowercased operator
                                            // on.
                                            case "int":

                                                int propValue = 0;

                                                int.TryParse(prop.Base.ValueToString, out propValue);

                                                if (op == "between" || op == "notbetween")
                                                {
                                                    int propEndValue = propValue;

                                                    int.TryParse(prop.SearchRangeEndValueToString, out propEndValue);


                                                    otherWhereAndBuilder.AppendWhere(fieldName, prop.Base.Mapping.DataType, propValue, propEndValue, op);
                                                }
                                                else
                                                {
                                                    otherWhereAndBuilder.AppendWhere(fieldName, prop.Base.Mapping.DataType, propValue, op);
                                                }
                                                break;


                                            case "date":
                                            case "time":
                                            case "datetime":
                                                if (prop.SearchOperator.ToLower() == "between" || prop.SearchOperator.ToLower() == "notbetween")
                                                {
                                                    otherWhereAndBuilder.AppendWhere(fieldName, prop.Base.Mapping.DataType,
                                                        prop.Base.Value, prop.SearchRangeEndValue, prop.SearchOperator);
                                                }
                                                else
                                                {
                                                    otherWhereAndBuilder.AppendWhere(fieldName, prop.Base.Mapping.DataType,
                                                        prop.Base.Value, prop.SearchOperator);
                                                }
                                                break;



                                            default:
                                                if (prop.SearchOperator.ToLower() == "between" || prop.SearchOperator.ToLower() == "notbetween")
                                                {

                                                    otherWhereAndBuilder.AppendWhere(
                                                        fieldName,
                                                        prop.Base.Mapping.DataType, prop.Base.Value, prop.SearchRangeEndValueToString, prop.SearchOperator);
                                                }
                                                else
                                                {
                                                    otherWhereAndBuilder.AppendWhere(
                                                        fieldName,
                                                        prop.Base.Mapping.DataType, prop.Base.Value, prop.SearchOperator);
                                                }
                                                break;
                                        }
                                    }
                                }

                            }
                        }




                        // The OleDB and the ESE extension lists are both applied when configured,
                        // whatever the domain of this branch. IN and NOTIN use a look-up subquery
                        // when InLookUp names one, otherwise the comma-separated InValues, so
                        // "A,B,C" gives A, B and C. With neither, nothing is added.
                        if (this.ListConfiguration.Domains.OleDB.QueryExtensions != null)
                        {
                            foreach (Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsWhereAppend beqew in this.ListConfiguration.Domains.OleDB.QueryExtensions.Where.Appends)
                            {
                                BusinessEntityPropertyMapping bepm = configuration.PropertyMappings.Find(p => p.PropertyName == beqew.PropertyName);
                                string fieldName = domainHelper.QualifyColumnName(bepm, qb);
                                if (beqew.Operator.ToLower() == "in" || beqew.Operator.ToLower() == "notin")
                                {
                                    if (beqew.InLookUp.Length > 0)
                                    {
                                        queryExtensionsAndBuilder.AppendWhere(fieldName, beqew.DataType, GetLookUpSubQuery(beqew.InLookUp), beqew.Operator);
                                    }
                                    else if (beqew.InValues.Length > 0)
                                    {
                                        queryExtensionsAndBuilder.AppendWhere(fieldName, beqew.DataType, beqew.InValues.Split(','), beqew.Operator);
                                    }
                                }
                                else
                                    queryExtensionsAndBuilder.AppendWhere(fieldName, beqew.DataType, beqew.PropertyValue, beqew.Operator);
                            }
                        }



                        if (this.ListConfiguration.Domains.ESE.QueryExtensions != null)
                        {
                            foreach (Silver.Configuration.ESE.BusinessEntityListQueryExtensionsWhereAppend beqew in this.ListConfiguration.Domains.ESE.QueryExtensions.Where.Appends)
                            {
                                BusinessEntityPropertyMapping bepm = configuration.PropertyMappings.Find(p => p.PropertyName == beqew.PropertyName);
                                string fieldName = domainHelper.QualifyColumnName(bepm, qb);
                                if (beqew.Operator.ToLower() == "in" || beqew.Operator.ToLower() == "notin")
                                {
                                    if (beqew.InLookUp.Length > 0)
                                    {
                                        queryExtensionsAndBuilder.AppendWhere(fieldName, beqew.DataType, GetLookUpSubQuery(beqew.InLookUp), beqew.Operator);
                                    }
                                    else if (beqew.InValues.Length > 0)
                                    {
                                        queryExtensionsAndBuilder.AppendWhere(fieldName, beqew.DataType, beqew.InValues.Split(','), beqew.Operator);
                                    }
                                }
                                else
                                    queryExtensionsAndBuilder.AppendWhere(fieldName, beqew.DataType, beqew.PropertyValue, beqew.Operator);
                            }
                        }




                        // Signatures here are tried as a constant first and then as a security
                        // property; remainders are not tried. An empty or unresolved value records
                        // an error instead of a predicate.
                        foreach (BusinessEntityProperty prop in searchEntity.Properties)
                        {
                            if (prop.Mapping.Source != null)
                            {
                                if (prop.Mapping.Source.IsSignature)
                                {
                                    string fName = domainHelper.QualifyColumnName(prop, qb);

                                    ValueEvaluator ev = new ValueEvaluator(evaluatorContext, "BusinessEntityList.GetEntities: ");
                                    if (ev.EvaluateConstant(prop.Mapping.Source.Identifier, prop) ||
                                        ev.EvaluateSecurityProperty(prop.Mapping.Source.Identifier))
                                    {
                                        if (ev.Errors.Count == 0)
                                        {
                                            if (ev.ValueToString.Length > 0)
                                            {
                                                signatureAndBuilder.AppendWhere(fName, prop.Mapping.DataType, ev.Value, prop.SearchOperator);
                                            }
                                            else
                                            {
                                                errors.Add(new Core.Error("BsuinessEntityList.GetEntities: Empty Signature value"));
                                            }
                                        }
                                        else
                                        {
                                            errors.AddRange(ev.Errors);
                                        }
                                    }
                                    else
                                    {
                                        errors.Add(new Core.Error("BsuinessEntityList.GetEntities: Mising Signature value"));
                                    }
                                }
                            }
                        }







                        if (preCheckresult == PreCheckResults.Filtered)
                        {
                            List<BusinessEntitySecurityFilter> filterItems = entitySecurity.SecurityFilters;

                            if (filterItems.Count > 0)
                            {
                                foreach (BusinessEntitySecurityFilter bf in filterItems)
                                {


                                    if (bf.BusinessEntityProperty.Contains("."))
                                    {
                                        // The dotted name is passed whole to
                                        // FindBusinessEntityProperty, while the OData branch
                                        // splits it into base and property first.
                                        BusinessEntityProperty busiProp = searchEntity.FindBusinessEntityProperty(bf.BusinessEntityProperty);
                                        if (busiProp != null)
                                        {
                                            List<object> filterValues = new List<object>();
                                            string fieldName = domainHelper.QualifyColumnName(busiProp, qb);

                                            if (bf.Operator.ToUpper() == "IN" && bf.InLookUpConfiguration != null)
                                            {
                                                DataSet ds = lookUpDataObject.RetrieveDataSet(bf.InLookUpConfiguration, true);
                                           
                                                
                                                if (ds != null)
                                                {
                                                    if (ds.Tables.Count == 1)
                                                    {
                                                        foreach (DataRow row in ds.Tables[0].Rows)
                                                        {
                                                            filterValues.Add(row.ItemArray[0]);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                foreach (Silver.Configuration.BusinessEntitySecurityFilterValue filterValue in bf.FilterValues)
                                                {
                                                    ValueEvaluator ev = new ValueEvaluator(evaluatorContext, "BusinessEntityList.GetEntities (SecurityFilter OleDB): ");
                                                    bool preresult = false;
                                                    if (ev.EvaluateSecurityProperty(filterValue.Value) ||
                                                        ev.EvaluateConstant(filterValue.Value, busiProp) ||
                                                        ev.EvaluateRemainder(filterValue.Value, busiProp))
                                                    {
                                                        if (ev.Errors.Count == 0)
                                                        {
                                                            filterValues.Add(ev.Value);
                                                        }
                                                        else
                                                        {
                                                            errors.AddRange(ev.Errors);
                                                        }
                                                        preresult = true;
                                                    }
                                                    if (!preresult)
                                                    {
                                                        errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + bf.Name + "]: Value [" + filterValue.Value + "] missing keyword"));
                                                    }
                                                }
                                            }
                                            if (errors.Count == 0)
                                            {
                                                BuilderBase andBuilderBase;
                                                // In the OleDB branch, filters that always apply go
                                                // into the top-level safety group. Exception-able
                                                // filters go into overrulableFilterAndBuilder, which is ORed with
                                                // the exceptions.
                                                if (bf.OverruleExceptions || entitySecurity.SecurityExceptions.Count == 0)
                                                    andBuilderBase = safetyFilterAndBuilder;
                                                else
                                                    andBuilderBase = overrulableFilterAndBuilder;
                                                switch (bf.Operator.ToUpper())
                                                {
                                                    case "IN":
                                                        if (filterValues.Count > 0)
                                                        {
                                                            // Each IN value is parsed to the property's type and
                                                            // written as an SQL literal for the provider. A
                                                            // value that fails to parse is left out with an
                                                            // error, and the remaining ones are still used.
                                                            SQLLiteralEx sqlLiteral = new SQLLiteralEx(domain);
                                                            List<string> strs = new List<string>();
                                                            foreach (object val in filterValues)
                                                            {
                                                                object objValue;
                                                                if (busiProp.TryParse(val, out objValue))
                                                                {
                                                                    strs.Add(sqlLiteral.LiteralValue(objValue));
                                                                }
                                                                else
                                                                {
                                                                    errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + bf.Name + "]: FilterValue can not be parsed"));
                                                                }
                                                            }
                                                            andBuilderBase.AppendWhere(fieldName, busiProp.Mapping.DataType, strs.ToArray(), bf.Operator);
                                                        }
                                                        else
                                                        {
                                                            if (bf.InLookUpConfiguration != null)
                                                            {
                                                                andBuilderBase.AppendWhere(new NeverPredicate());
                                                            }
                                                            else
                                                            {
                                                                errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + bf.Name + "]: No filterValues supplied"));
                                                            }
                                                        }
                                                        break;
                                                    case "BETWEEN":
                                                    case "NOTBETWEEN":
                                                        if (filterValues.Count == 2)
                                                        {
                                                            andBuilderBase.AppendWhere(fieldName, busiProp.Mapping.DataType,
                                                                filterValues[0], filterValues[1], bf.Operator);
                                                        }
                                                        else
                                                        {
                                                            errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + bf.Name + "]: Expected two values"));
                                                        }
                                                        break;
                                                    default:
                                                        if (filterValues.Count == 1)
                                                        {
                                                            andBuilderBase.AppendWhere(fieldName, busiProp.Mapping.DataType,
                                                                filterValues[0], bf.Operator);
                                                        }
                                                        else
                                                        {
                                                            errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + bf.Name + "]: Exected single value"));
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + bf.Name + "]: Property [" +
                                                bf.BusinessEntityProperty + "] not found in [" + searchEntity.Configuration.Name + "]"));
                                        }
                                    }
                                    else
                                    {
                                        errors.Add(new Core.Error("Filter property specification must be fullyQualified [BaseEntity.PropertyName]"));
                                    }
                                }
                                // Exceptions are ORed inside exceptionsFilterOrBuilder, which sits
                                // beside the overrulable filters. An IN exception with no values
                                // adds nothing.
                                foreach (BusinessEntitySecurityException securityException in entitySecurity.SecurityExceptions)
                                {
                                    if (securityException.BusinessEntityProperty.Contains("."))
                                    {
                                        BusinessEntityProperty busiProp = searchEntity.FindBusinessEntityProperty(securityException.BusinessEntityProperty);
                                        if (busiProp != null)
                                        {
                                            List<object> exceptions = new List<object>();
                                            string fieldName = domainHelper.QualifyColumnName(busiProp, qb);
                                            if (securityException.Operator.ToUpper() == "IN" && securityException.InLookUpConfiguration != null)
                                            {
                                                DataSet ds = lookUpDataObject.RetrieveDataSet(securityException.InLookUpConfiguration, true);
                                                if (ds != null)
                                                {
                                                    if (ds.Tables.Count == 1)
                                                    {
                                                        foreach (DataRow row in ds.Tables[0].Rows)
                                                        {
                                                            exceptions.Add(row.ItemArray[0]);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                foreach (BusinessEntitySecurityExceptionValue exceptionValue in securityException.ExceptionValues)
                                                {
                                                    ValueEvaluator ev = new ValueEvaluator(evaluatorContext, "BusinessEntityList.GetEntities (Exceptions OleDB): ");
                                                    bool preresult = false;
                                                    if (ev.EvaluateSecurityProperty(exceptionValue.Value) ||
                                                        ev.EvaluateConstant(exceptionValue.Value, busiProp) ||
                                                        ev.EvaluateRemainder(exceptionValue.Value, busiProp))
                                                    {
                                                        if (ev.Errors.Count == 0)
                                                        {
                                                            exceptions.Add(ev.Value);
                                                        }
                                                        else
                                                        {
                                                            errors.AddRange(ev.Errors);
                                                        }
                                                        preresult = true;
                                                    }
                                                    if (!preresult)
                                                    {
                                                        errors.Add(new Core.Error("BusinessEntitySecurityException [" + securityException.Name + "]: Value [" + exceptionValue.Value + "] missing keyword"));
                                                    }
                                                }
                                            }
                                            if (errors.Count == 0)
                                            {
                                                switch (securityException.Operator.ToUpper())
                                                {
                                                    case "IN":
                                                        if (exceptions.Count > 0)
                                                        {
                                                            SQLLiteralEx sqlLiteral = new SQLLiteralEx(domain);
                                                            List<string> strs = new List<string>();
                                                            foreach (object val in exceptions)
                                                            {
                                                                object objValue;
                                                                if (busiProp.TryParse(val, out objValue))
                                                                {
                                                                    strs.Add(sqlLiteral.LiteralValue(objValue));
                                                                }
                                                                else
                                                                {
                                                                    errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + securityException.Name + "]: ExceptionValue can not be parsed"));
                                                                }
                                                            }
                                                            exceptionsFilterOrBuilder.AppendWhere(fieldName, busiProp.Mapping.DataType, strs.ToArray(), securityException.Operator);
                                                        }
                                                        break;
                                                    case "BETWEEN":
                                                    case "NOTBETWEEN":
                                                        if (exceptions.Count == 2)
                                                        {
                                                            exceptionsFilterOrBuilder.AppendWhere(fieldName, busiProp.Mapping.DataType,
                                                                exceptions[0], exceptions[1], securityException.Operator);
                                                        }
                                                        else
                                                        {
                                                            errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + securityException.Name + "]: Expected two values"));
                                                        }
                                                        break;
                                                    default:
                                                        if (exceptions.Count == 1)
                                                        {
                                                            exceptionsFilterOrBuilder.AppendWhere(fieldName, busiProp.Mapping.DataType,
                                                                exceptions[0], securityException.Operator);
                                                        }
                                                        else
                                                        {
                                                            errors.Add(new Core.Error("BusinessEntitySecurityFilter [" + securityException.Name + "]: Expected single value"));
                                                        }
                                                        break;
                                                }

                                            }
                                        }
                                        else
                                        {
                                            errors.Add(new Core.Error("BusinessEntitySecurityException [" + securityException.Name + "]: Property [" +
                                                securityException.BusinessEntityProperty + "] not found in [" + searchEntity.Configuration.Name + "]"));
                                        }
                                    }
                                    else
                                    {
                                        errors.Add(new Core.Error("Exception property specification must be fullyQualified [BaseEntityName.PropertyName]"));
                                    }
                                }
                            }
                            else
                            {
                                // Filtered with no filter items adds a never-true predicate to the
                                // group that always applies, so no row is returned.
                                safetyFilterAndBuilder.AppendWhere(new NeverPredicate());
                            }
                        }


                        // GetSearchOperator turns EQ or NE with a null value into ISNULL or
                        // ISNOTNULL. When no evaluator matches, the configured value is used as it
                        // is.
                        if (silverCopyActionConstraints != null)
                        {
                            foreach (SilverCopyActionConstraint sca in silverCopyActionConstraints)
                            {
                                BusinessEntityProperty bep = searchEntity.FindBusinessEntityProperty(sca.PropertyName);
                                if (bep != null)
                                {
                                    string fieldName = domainHelper.QualifyColumnName(bep, qb);
                                    ValueEvaluator ev = new ValueEvaluator(evaluatorContext, "BusinessEntityList.GetEntities: ");
                                    object propertyValue;
                                    if (ev.EvaluateConstant(sca.PropertyValue) ||
                                        ev.EvaluateSecurityProperty(sca.PropertyValue) ||
                                        ev.EvaluateBusinessEntityProperty(sca.PropertyValue) ||
                                        ev.EvaluateBasementCall(sca.PropertyValue, sca.BasementDomain, sca.BasementDomainIdentifier) ||
                                        ev.EvaluateBasementCall(sca.PropertyValueBasementCall, sca.BasementDomain, sca.BasementDomainIdentifier))
                                    {
                                        propertyValue = ev.Value;
                                    }
                                    else
                                    {
                                        propertyValue = sca.PropertyValue;
                                    }
                                    if (ev.Errors.Count == 0)
                                    {
                                        copyActionConstraintsAndBuilder.AppendWhere(fieldName,
                                                sca.DataType, propertyValue,
                                                GetSearchOperator(sca.Operator, propertyValue));
                                    }
                                    else
                                        errors.AddRange(ev.Errors);
                                }
                                else
                                {
                                    errors.Add(new Core.Error($"SilverCopyActionContraint property [{sca.PropertyName}] can not be found "));
                                }
                            }
                        }




                        // Runtime sort fields come first. Configured order fields are used only
                        // when there is no runtime one. Every key part not already ordered is then
                        // added ascending.
                        List<BusinessEntityProperty> orderBys = searchEntity.Properties.FindAll(p => p.RuntimeOrderFieldActive);

                        foreach (BusinessEntityProperty orderProp in orderBys)
                        {
                            qb.AppendOrderBy(domainHelper.QualifyColumnName(orderProp, qb), orderProp.RuntimeOrderDirectionString);
                        }
                        OrderPropertyDefaultSortOrder propOrder = OrderPropertyDefaultSortOrder.ASC;
                        if (0 < orderBys.Count)
                            propOrder = orderBys[0].RuntimeOrderDirection;
                        if (orderBys.Count == 0)
                        {
                            foreach (BusinessEntityProperty prop in searchEntity.Properties)
                            {
                                if (prop.Mapping.Order.OrderField && !orderBys.Contains(prop))
                                {
                                    qb.AppendOrderBy(domainHelper.QualifyColumnName(prop, qb), prop.RuntimeOrderDirectionString);
                                }
                            }
                        }

                        foreach (BusinessEntityProperty prop in searchEntity.KeyPartProperties)
                        {
                            // && binds tighter than ||, so a key part counts as ordered when it is
                            // a runtime sort field, or when there are no runtime sort fields and
                            // it is a configured order field.
                            bool found = orderBys.Contains(prop) || orderBys.Count == 0 && prop.Mapping.Order.OrderField;
                            if (!found)
                            {
                                qb.AppendOrderBy(domainHelper.QualifyColumnName(prop, qb), "ASC");
                            }
                        }






                        // The count query runs on its own connection. A failure records the error
                        // and ends the call with no items. The result is text that is converted,
                        // so "42" gives selectCount 42.
                        object retVal = ExecuteScalar(qb.CountQuery, new OleDbConnection(connectionString));
                        if (retVal == null)
                        {
                            return;
                        }
                        selectCount = Convert.ToInt32(retVal);

                        // MSSQLSERVER sources with a positive page size use server paging: offset
                        // and page size go into the SQL. Other sources ask for the first
                        // start+size rows and skip the leading rows while reading, so start 20
                        // with size 10 gives Top 30.
                        bool isServerWithPaging = domain == OLEDBTYPES.MSSQLSERVER && pageSize > 0;
                        int requestedPageSize = Math.Clamp(pageSize, 1, 1000);

                        if (isServerWithPaging)
                        {
                            qb.Offset = Math.Max(startRowIndex, 0);
                            qb.PageSize = requestedPageSize;
                        }
                        else
                        {
                            // The sum is computed as long and capped at int.MaxValue, so a very
                            // large start row cannot overflow. With maxPages, Top is also capped
                            // at maxPages times the page size, so 3 pages of 10 allow at most 30
                            // rows.
                            long upperBound = (long)Math.Max(startRowIndex, 0) + requestedPageSize;
                            int limitedUpperBound = (int)Math.Min(upperBound, int.MaxValue);
                            if (maxPages > 0)
                            {
                                qb.Top = Math.Min(limitedUpperBound, maxPages * requestedPageSize);
                            }
                            else
                            {
                                qb.Top = limitedUpperBound;
                            }
                        }

                        // The final SQL text is the cache key, so any change in criteria, order or
                        // paging misses the cache.
                        string query = qb.SQL;

                        SilverDataObjectCache dataObjectCache = null;
                        SilverDataObjectCacheItem dataObjectCacheItem = null;


                        if (dataObjectCacheController != null)
                        {
                            // The cache is chosen by the main base entity configuration's domain
                            // identifier.
                            dataObjectCache = dataObjectCacheController.GetCache(baseEntityConfiguration.DomainIdentifier);
                            if (dataObjectCache != null)
                            {
                                dataObjectCacheItem = dataObjectCache.Get(query);
                            }
                        }





                        DataSet entitiesDataSet;
                        if (dataObjectCacheItem != null)
                        {
                            entitiesDataSet = (DataSet)dataObjectCacheItem.Data;
                        }
                        else
                        {
                            Clear();

                            OleDbConnection connection = new OleDbConnection(connectionString);
                            entitiesDataSet = GetEntitiesDataSet(qb, connection);
                            sqlStatement = query;

                            // The first result table is renamed to the configured table name
                            // before it is cached.
                            entitiesDataSet.Tables[0].TableName = queryTableName;

                            if (dataObjectCache != null)
                            {
                                dataObjectCache.Add(new SilverDataObjectCacheItem(query, entitiesDataSet));
                            }
                        }

                        int pageItemCount = 0;
                        int rowIndex = 0;
                        // The first column of every returned row is kept as a key value, including
                        // rows skipped for paging.
                        allKeyValues.AddRange(entitiesDataSet.Tables[0].Rows.Cast<DataRow>().Select(dr => dr[0].ToString()));
                        // TakeWhile reads pageItemCount each time a row is pulled, so iteration
                        // stops once a full page is mapped. Without server paging, rows up to
                        // startRowIndex are counted but skipped, so with start 20 mapping begins
                        // at the 21st row.
                        foreach (DataRow datarow in entitiesDataSet.Tables[0].Rows.Cast<DataRow>().TakeWhile(r => pageItemCount < requestedPageSize))
                        {
                            rowIndex++;
                            if (isServerWithPaging || startRowIndex < rowIndex)
                            {
                                if (pageItemCount == requestedPageSize)
                                {
                                    break;
                                }
                                // Composite keys are joined with |, so key parts 7 and A give
                                // "7|A". This string is the key that DoMapping fetches by.
                                string pkvalue = "";
                                foreach (string pk in pkProps)
                                {
                                    if (pkvalue == "")
                                    {
                                        pkvalue = datarow[pk].ToString();
                                    }
                                    else
                                    {
                                        pkvalue = pkvalue + "|" + datarow[pk].ToString();
                                    }
                                }

                                if (DoMapping(pageItemCount, pkvalue, searchEntity, businessObjects))
                                {
                                    pageItemCount++;
                                }

                            }
                        }

                        // With start row 20, page size 10 and 95 rows: pageIndex 3 and pageCount
                        // 10, which is capped by maxPages when that is positive.
                        pageIndex = startRowIndex / requestedPageSize + 1;
                        pageCount = (selectCount + requestedPageSize - 1) / requestedPageSize;
                        if (maxPages > 0)
                        {
                            pageCount = Math.Min(pageCount, maxPages);
                        }
                        this.pageSize = requestedPageSize;

                    }
                }
                else
                {
                    errors.Add(new Core.Error("BusinessEntityList.GetEntities: " + "Need DataFetchStrategy instance"));
                }
            }
            catch (OutgoingAuthorizationProblemException)
            {
                // Authorization problems go back to the caller. Every other exception is recorded,
                // and the list keeps whatever items were added before the failure.
                throw;
            }
            catch (Exception ex)
            {
                errors.Add(new Core.Error("BusinessEntityList.GetEntities: " + ex.Message));
            }
        }
        public bool CreatePermission()
        {
            return false;
        }
        /// <summary>
        /// Builds an untyped table with one column for each requested property name and one row for
        /// each item, in list order. Items are enumerated as BusinessEntity, so every item must be
        /// of that type, and each name must resolve through FindBusinessEntityProperty.
        /// </summary>
        public DataTable GetEntitiesDataTable(string[] propertyNames)
        {
            DataTable table = new DataTable();
            foreach (string propertyName in propertyNames)
            {
                DataColumn column = new DataColumn();
                column.ColumnName = propertyName;
                table.Columns.Add(column);
            }
            foreach (BusinessEntity be in this)
            {
                DataRow row = table.NewRow();
                foreach (string property in propertyNames)
                {
                    row[property] = be.FindBusinessEntityProperty(property).Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Construct a subquery
        /// </summary>
        /// <param name="lookUpName"></param>
        /// <returns></returns>
        private SilverQueryBuilder GetLookUpSubQuery(string lookUpName)
        {
            // Finds the IN look-up configuration by name. An unknown name returns null, and so
            // does a look-up whose domain is neither OleDB nor ESE.
            LookUpConfiguration luc = this.listConfiguration.Domains.InLookUpConfigurations.Find(p => p.Name == lookUpName);
            if (luc != null)
            {
                SilverQueryBuilder qb = null;
                switch (luc.Domain)
                {
                    case "OleDB":
                        qb = new SilverQueryBuilder(luc.Domains.OleDB.OleDBType);
                        break;
                    case "ESE":
                        qb = new SilverQueryBuilder(luc.Domains.ESE.OleDBType);
                        break;
                }
                if (qb != null)
                {

                    // The subquery selects the look-up's key column from its data source, filtered
                    // by its configured Where appends.
                    qb.AppendSelect(qb.SQLNameQualifier.QualifyColumnName(luc.LookUpDomainBase.DataKeyColumnName));
                    qb.AppendFrom(qb.SQLNameQualifier.QualifyTableName(luc.LookUpDomainBase.DataSourceName));
                    if (luc.LookUpDomainBase.QueryExtensions != null)
                    {
                        // IN and NOTIN need a non-empty comma list, and null checks take no value.
                        // Other appends use a function value when one is given and otherwise the
                        // plain field value.
                        foreach (Silver.Configuration.LookUpQueryExtensionsWhereAppend lueea in luc.LookUpDomainBase.QueryExtensions.Where.Appends)
                        {
                            string pName = qb.SQLNameQualifier.QualifyColumnName(lueea.FieldName);
                            string searchOp = lueea.Operator.ToLower();
                            if (searchOp == "in" || searchOp == "notin")
                            {
                                if (lueea.InValues.Length > 0)
                                {
                                    qb.AppendWhere(pName, lueea.DataType, lueea.InValues.Split(','), lueea.Operator);
                                }
                            }
                            else if (searchOp == "isnull" || searchOp == "isnotnull")
                                qb.AppendWhere(pName, lueea.Operator);
                            else if (lueea.FieldValueFunction.Length > 0)
                            {
                                // A function such as SilverSession.X uses the value of security
                                // property X, and an unknown X records an error. A function
                                // without that prefix adds no predicate.
                                if (lueea.FieldValueFunction.StartsWith("SilverSession."))
                                {
                                    string securityPropertyName = lueea.FieldValueFunction.Replace("SilverSession.", "");
                                    BusinessEntityProperty bep = this.securityProperties.Find(p=> p.Mapping.PropertyName == securityPropertyName);
                                    if (bep != null)
                                        qb.AppendWhere(pName, lueea.DataType, bep.ValueToString, lueea.Operator);
                                    else
                                        errors.Add(new Core.Error("SecurityProperty [" + securityPropertyName + "] not found"));
                                }
                            }
                            else
                            {
                                qb.AppendWhere(pName, lueea.DataType, lueea.FieldValue, lueea.Operator);
                            }
                        }
                    }
                }
                return qb;
            }
            else
                return null;


        }
        /// <summary>
        /// Picks the OleDB or ESE column of the property by the given domain name and qualifies it
        /// with the base entity's table qualifiers. When the base entity has none, its plain name
        /// is used.
        /// </summary>
        private string QualifyPropertyName(BusinessEntityProperty bep,Dictionary<string, SQLQualifiers> tableQualifiers, string domain, SilverQueryBuilder qb)
        {
            string dcn;
            if (domain == "OleDB")   dcn =  bep.Mapping.Base.Domains.OleDB.DataColumnName;   else dcn =  bep.Mapping.Base.Domains.ESE.DataColumnName;
            if (tableQualifiers.ContainsKey(bep.Mapping.Base.BaseEntityName))
                return qb.SQLNameQualifier.QualifyColumnName(tableQualifiers[bep.Mapping.Base.BaseEntityName], dcn);
            else
                    return qb.SQLNameQualifier.QualifyColumnName(bep.Mapping.Base.BaseEntityName, dcn);

        }
        /// <summary>
        /// EQ with a null value becomes ISNULL and NE becomes ISNOTNULL, matching either case of
        /// the operator text. Every other operator, and any non-null value, returns the operator
        /// unchanged.
        /// </summary>
        private string GetSearchOperator(string searchOperator, object searchValue)
        {
            if (searchValue == null)
            {
                if (searchOperator.ToUpper() == "EQ")
                    searchOperator = "ISNULL";
                if (searchOperator.ToUpper() == "NE")
                    searchOperator = "ISNOTNULL";
            }
            return searchOperator;
        }
        /// <summary>
        /// Creates the template item for the OData path. Without controllerMethods, it copies the
        /// session settings from the given entity, wires this list's caches, providers and
        /// privileges, and builds fresh base entities from the configuration mappings with their
        /// domain settings copied over.
        /// </summary>
        private IBusinessEntity InstantiateBusinessEntity(IBusinessEntity businessEntity)
        {

            IBusinessEntity listItemEntity;

            if (controllerMethods != null)
            {
                listItemEntity = controllerMethods.InstantiateBusinessEntity(businessEntity.Configuration, false);
                listItemEntity.IncludeAllLookUpValues = false;
            }
            else
            {
                listItemEntity = new BusinessEntity(businessEntity.Configuration, false);
                listItemEntity.SessionSecurityProperties = businessEntity.SessionSecurityProperties;
                listItemEntity.SettingsDocument = businessEntity.SettingsDocument;
                listItemEntity.SolutionConfiguration = businessEntity.SolutionConfiguration;

                listItemEntity.GlobalBasementCallCache = basementCallCache;
                listItemEntity.DataObjectCacheController = dataObjectCacheController;
                listItemEntity.UserAccessTokenProvider = userAccessTokenProvider;
                listItemEntity.WebClientExceptionHandler = webClientExceptionHandler;
                listItemEntity.PrivilegedActions = privilegedActions;

                listItemEntity.IncludeAllLookUpValues = false;

                IBaseEntity baseEntity = null;
                // One new base entity per configuration mapping, in mapping order. Each takes its
                // connection details from the existing base entity of the same base entity name.
                foreach (BaseEntityConfigurationMapping mapping in businessEntity.Configuration.BaseEntityMappings)
                {
                    IBaseEntity baseEntityExisting = businessEntity.BaseEntities.Find(p => p.Configuration.BaseEntity.Name == mapping.BaseEntity.Name);
                    baseEntity = new BaseEntity(mapping);
                    CopyDomainSettings(baseEntity, baseEntityExisting);
                    listItemEntity.BaseEntities.Add(baseEntity);
                }
                listItemEntity.Configuration = businessEntity.Configuration;
            }
            return listItemEntity;
        }
        /// <summary>
        /// Ensures the target has a settings object for its own domain and copies connection
        /// details from the source: service root and resource path for OData, and service URL,
        /// provider type and connection string for ESE. A missing source throws inside the try and
        /// is recorded. For OleDB only the empty object is ensured.
        /// </summary>
        private void CopyDomainSettings(IBaseEntity targetEntity, IBaseEntity sourceEntity)
        {
            switch (targetEntity.Domain)
            {
                case "OleDB":
                    if (targetEntity.Domains.OleDB == null)
                        targetEntity.Domains.OleDB = new BaseEntityDomainOleDB();
                    try
                    {
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new Core.Error("CopyDomainSettings: Error instantiating BaseEntityDomainOleDB: " + ex.Message));
                    }
                    break;
                case "OData":
                    if (targetEntity.Domains.OData == null)
                        targetEntity.Domains.OData = new BaseEntityDomainOData();
                    try
                    {
                        targetEntity.Domains.OData.ServiceRootURL = sourceEntity.Domains.OData.ServiceRootURL;
                        targetEntity.Domains.OData.ResourcePath = sourceEntity.Domains.OData.ResourcePath;
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new Core.Error("CopyDomainSettings: Error instantiating BaseEntityDomainOData: " + ex.Message));
                    }
                    break;
                case "ESE":
                    if (targetEntity.Domains.ESE == null)
                        targetEntity.Domains.ESE = new BaseEntityDomainESE();
                    try
                    {
                        targetEntity.Domains.ESE.ServiceURL = sourceEntity.Domains.ESE.ServiceURL;
                        targetEntity.Domains.ESE.OleDBType = sourceEntity.Domains.ESE.OleDBType;
                        targetEntity.Domains.ESE.OleDBConnectionString = sourceEntity.Domains.ESE.OleDBConnectionString;
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new Core.Error("CopyDomainSettings: Error instantiating BaseEntityDomainESE: " + ex.Message));
                    }
                    break;
            }

        }
        /// <summary>
        /// Binds a data row to a new item, then fetches it by its key property value with this
        /// list's parameters. An item the user may not read has its values cleared and is not
        /// added. Errors of type Error or Fatal are copied and make the result false.
        /// </summary>
        private bool DoMapping(int pageItemCount, IBusinessEntity searchEntity, DataRow dataRow)
        {
            bool success = true;
            IBusinessEntity beEntity = null;

            if (controllerMethods != null)
            {
                beEntity = controllerMethods.InstantiateBusinessEntity(searchEntity.Configuration, false);
                beEntity.IncludeAllLookUpValues = false;
            }
            else
            {
                beEntity = new BusinessEntity(searchEntity.Configuration, false);
                beEntity.SessionSecurityProperties = searchEntity.SessionSecurityProperties;
                beEntity.SettingsDocument = searchEntity.SettingsDocument;
                beEntity.SolutionConfiguration = searchEntity.SolutionConfiguration;

                beEntity.GlobalBasementCallCache = basementCallCache;
                beEntity.DataObjectCacheController = dataObjectCacheController;
                beEntity.UserAccessTokenProvider = userAccessTokenProvider;
                beEntity.WebClientExceptionHandler = webClientExceptionHandler;
                beEntity.PrivilegedActions = privilegedActions;

                beEntity.IncludeAllLookUpValues = false;

                IBaseEntity baseEntity = null;
                foreach (BaseEntityConfigurationMapping mapping in searchEntity.Configuration.BaseEntityMappings)
                {
                    IBaseEntity baseEntityExisting = searchEntity.BaseEntities.Find(p => p.Configuration.BaseEntity.Name == mapping.BaseEntity.Name);
                    baseEntity = new BaseEntity(mapping);
                    CopyDomainSettings(baseEntity, baseEntityExisting);
                    beEntity.BaseEntities.Add(baseEntity);
                }
                beEntity.Configuration = searchEntity.Configuration;

                FakeInjection(beEntity);
            }

            // The row is bound first, so KeyProperty holds the row's key when Fetch is called.
            DataBinder db = new DataBinder();
            db.DataRowToBusinessEntity(dataRow, beEntity);
            beEntity.Fetch(beEntity.KeyProperty.ValueToString, null, parameters, true, true);
            if (beEntity.AccessDenied)
            {
                foreach (BusinessEntityProperty bep in beEntity.Properties)
                {
                    bep.Value = null;
                }
            }
            else
            {
                this.Add(beEntity);
            }

            foreach (Silver.Core.Error beError in beEntity.Errors)
            {
                if (beError.ErrorType == ErrorType.Error || beError.ErrorType == ErrorType.Fatal)
                {
                    errors.Add(beError);
                    success = false;
                }
            }

            return success;
        }
        /// <summary>
        /// Creates a new item like the template, fetches it by the given key text and the business
        /// objects, and adds it. Errors of type Error or Fatal are copied and make the result
        /// false, which the callers use to decide whether to count the item.
        /// </summary>
        private bool DoMapping(int pageItemCount, string pkValue, IBusinessEntity searchEntity, SilverBusinessObjects businessObjs)
        {
            bool success = true;
            IBusinessEntity beEntity = null;

            if (controllerMethods != null)
            {
                beEntity = controllerMethods.InstantiateBusinessEntity(searchEntity.Configuration, false);
                beEntity.IncludeAllLookUpValues = false;
            }
            else
            {
                beEntity = new BusinessEntity(searchEntity.Configuration, false);
                beEntity.SessionSecurityProperties = searchEntity.SessionSecurityProperties;
                beEntity.SettingsDocument = searchEntity.SettingsDocument;
                beEntity.SolutionConfiguration = searchEntity.SolutionConfiguration;

                beEntity.GlobalBasementCallCache = basementCallCache;
                beEntity.DataObjectCacheController = dataObjectCacheController;
                beEntity.UserAccessTokenProvider = userAccessTokenProvider;
                beEntity.WebClientExceptionHandler = webClientExceptionHandler;
                beEntity.PrivilegedActions = privilegedActions;

                beEntity.IncludeAllLookUpValues = false;

                IBaseEntity baseEntity = null;
                foreach (BaseEntityConfigurationMapping mapping in searchEntity.Configuration.BaseEntityMappings)
                {
                    IBaseEntity baseEntityExisting = searchEntity.BaseEntities.Find(p => p.Configuration.BaseEntity.Name == mapping.BaseEntity.Name);
                    baseEntity = new BaseEntity(mapping);
                    CopyDomainSettings(baseEntity, baseEntityExisting);
                    beEntity.BaseEntities.Add(baseEntity);
                }
                beEntity.Configuration = searchEntity.Configuration;

                FakeInjection(beEntity);
            }

            try
            {
                // An empty parameter collection is passed as null.
                if (parameters.Count == 0)
                {
                    beEntity.Fetch(pkValue, businessObjs, null, true, true);
                }
                else
                {
                    beEntity.Fetch(pkValue, businessObjs, parameters, true, true);
                }



                // An item the user may not read is still added, but with every property value set
                // to null.
                if (beEntity.AccessDenied)
                {
                    pageItemCount--;
                    foreach (BusinessEntityProperty bep in beEntity.Properties)
                    {
                        bep.Value = null;
                    }
                }
                Add(beEntity);

                foreach (Silver.Core.Error beError in beEntity.Errors)
                {
                    if (beError.ErrorType == ErrorType.Error || beError.ErrorType == ErrorType.Fatal)
                    {
                        errors.Add(beError);
                        success = false;
                    }
                }
            }
            catch (Exception)
            {
                // An exception from Fetch is recorded with the configuration name and the key, the
                // item is not added, and the result is false.
                this.errors.Add(new Core.Error("BusinessEntityList.DoMapping: " + searchEntity.Configuration.Name + ".Fetch(" + pkValue + ")"));
                success = false;
            }
            return success;
        }
        /// <summary>
        /// Sends the builder's request and returns its rows as dictionaries, at most maxListSize of
        /// them. With reportErrors false, service errors and exceptions are ignored and the result
        /// may be null. Authorization problems are always rethrown.
        /// </summary>
        protected List<Dictionary<string, System.Object>> GetEntitiesDictionaryList(SilverODataRequestBuilder rb, SilverUserAccessToken userAccessToken, int maxListSize, bool reportErrors = true)
        {
            List<Dictionary<string, System.Object>> dictionaryList = null;
            try
            {
                Uri uri = rb.Request();

                ODataWebClientService oDataWebClientService = new ODataWebClientService(userAccessToken, webClientExceptionHandler);
                dictionaryList = oDataWebClientService.ReadJson(uri, maxListSize);
                if (reportErrors)
                    if (oDataWebClientService.Errors.Count > 0)
                    {
                        errors.AddRange(oDataWebClientService.Errors);
                    }

            }
            catch (OutgoingAuthorizationProblemException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (reportErrors)
                {
                    errors.Add(new Core.Error("Error constructing DataSet for ServiceRequest-statement [" + rb.Request()?.ToString() + "]"));
                    errors.Add(new Core.Error("BusinessEntityList.GetEntitiesDictionaryList: " + ex.Message));
                }
            }
            return dictionaryList;
        }
        /// <summary>
        /// Fills a new DataSet from the builder's SQL on the given connection. On failure the SQL
        /// text and the message are recorded, and the DataSet is returned as it is, possibly
        /// without tables.
        /// </summary>
        protected DataSet GetEntitiesDataSet(SilverQueryBuilder qb, OleDbConnection connection)
        {
            DataSet getEntitiesDataSet = new DataSet();
            try
            {
                OleDbCommand com = new OleDbCommand(qb.SQL, connection);
                connection.Open();
                OleDbDataAdapter da = new OleDbDataAdapter(com);
                da.Fill(getEntitiesDataSet);
                connection.Close();
            }
            catch (Exception ex)
            {
                errors.Add(new Core.Error("Error constructing DataSet for SQL-statement [" + qb.SQL + "]"));
                errors.Add(new Core.Error("BusinessEntityList.GetEntitiesDataSet: " + ex.Message));
            }
            return getEntitiesDataSet;
        }
        /// <summary>
        /// Returns the scalar result as text, or null after recording the error when opening,
        /// running or converting fails.
        /// </summary>
        public object ExecuteScalar(string query, OleDbConnection oleDBConnection)
        {
            object retval = null;
            try
            {
                OleDbCommand command = new OleDbCommand(query, oleDBConnection);
                command.Connection.Open();
                retval = command.ExecuteScalar().ToString();
                command.Connection.Close();
            }
            catch (Exception ex)
            {
                errors.Add(new Core.Error(string.Format("ExecuteScalar: {0}", ex.Message)));
                retval = null;
            }
            return retval;
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public Silver.Core.Errors Errors
        {
            get { return errors; }
        }
        public BusinessEntityConfiguration Configuration
        {
            get { return configuration; }
            set { configuration = value; }
        }
        public BusinessEntityListConfiguration ListConfiguration
        {
            get { return listConfiguration; }
            set { listConfiguration = value; }
        }
        public SilverCopyActionConstraints SilverCopyActionConstrains
        {
            get { return silverCopyActionConstraints; }
            set { silverCopyActionConstraints = value; }
        }
        public DataFetchStrategyComponents DataFetchStrategyComponents
        {
            get { return dataFetchStrategyComponents; }
            set { dataFetchStrategyComponents = value; }
        }
        public String SqlStatement
        {
            get { return sqlStatement; }
        }
        public String ODataRequest
        {
            get { return odataRequest; }
        }
        public SilverBasementCallCache BasementCallCache
        {
            get { return basementCallCache; }
            set { basementCallCache = value; }
        }
        public SilverDataObjectCacheController DataObjectCacheController
        {
            get { return dataObjectCacheController; }
            set { dataObjectCacheController = value; }
        }
        public SilverBusinessObjects BusinessObjects
        {
            get { return businessObjects; }
            set { businessObjects = value; }
        }
        public bool IsFunctionTable
        {
            get { return isFunctionTable; }
            set { isFunctionTable = value; }
        }
        public BusinessEntityProperties Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }
        /// <summary>
        /// Returns the session proxy's security properties when a proxy is set, otherwise the
        /// assigned ones. The setter always writes the field.
        /// </summary>
        public BusinessEntityProperties SecurityProperties
        {
            get
            {
                if (userSessionProxy != null)
                {
                    return userSessionProxy.SecurityProperties;
                }
                else return securityProperties;
            }
            set { securityProperties = value; }
        }
        /// <summary>
        /// Retrieves the UserAccessTokenProvider from the UserSessionProxy if the UserSessionProxy is present.
        /// Otherwise retrieves the UserAccessTokenProvider inputted.
        /// </summary>
        public IUserAccessTokenProvider UserAccessTokenProvider
        {
            // The session proxy is itself returned as the token provider when it is set. The
            // setter only changes the fallback.
            get
            {
                return userSessionProxy != null ? userSessionProxy : userAccessTokenProvider;
            }
            set { userAccessTokenProvider = value; }
        }
        public ISilverUserSessionProxy UserSessionProxy
        {
            get { return userSessionProxy; }
            set { userSessionProxy = value; }
        }
        public IWebClientExceptionHandler WebClientExceptionHandler
        {
            get { return webClientExceptionHandler; }
            set { webClientExceptionHandler = value; }
        }
        public IControllerMethods ControllerMethods
        {
            get { return controllerMethods; }
            set { controllerMethods = value; }
        }
        public PrivilegedActions PrivilegedActions
        {
            get { return privilegedActions; }
            set { privilegedActions = value; }
        }
        public int PageIndex
        {
            get { return pageIndex; }
            set { pageIndex = value; }
        }
        public int PageCount
        {
            get { return pageCount; }
            set { pageCount = value; }
        }
        public int PageSize
        {
            get { return pageSize; }
            // Non-positive sizes become 10. GetEntities clamps its own page size argument
            // separately and writes the clamped value to the field.
            set { pageSize = value > 0 ? value : 10; }
        }
        public int SelectCount
        {
            get { return selectCount; }
            set { selectCount = value; }
        }
        public List<string> AllKeyValues
        {
            get { return allKeyValues; }
            set { allKeyValues = value; }
        }
        public int MaxPages
        {
            get { return maxPages; }
            set { maxPages = value; }
        }
        public bool AllowExcelExport
        {
            get { return allowExcelExport; }
            set { allowExcelExport = value; }
        }
        public bool Blocked
        {
            get { return blocked; }
            set { blocked = value; }
        }
        /// <summary>
        /// An empty field value returns an empty string without any query. Otherwise the look-up
        /// data object retrieves the display text.
        /// </summary>
        private string SingleValueLookUpRetrieve(SilverLookUpDataObject lookUpDataObject, BaseEntityPropertyLookUp lookUp)
        {
            string val = "";
            if (lookUp.FieldValueToString.Length == 0)
                return val;
            else
            {
                return lookUpDataObject.SingleValueLookUpRetrieve(lookUp);
                }
        }

        /// <summary>
        /// Builds and runs a SQL look-up for OleDB look-ups only, and other domains give an empty
        /// string. Several display columns separated by ; are concatenated, so "First;Last" selects
        /// CAST(First) + ' - ' + CAST(Last). A value is returned only when exactly one row matches.
        /// </summary>
        private string OBSOLETESingleValueLookUpRetrieve(BaseEntityPropertyLookUp lookUp)
        {
            string val = "";
            if (lookUp.FieldValueToString.Length == 0)
                return val;
            else
            {
                if (lookUp.Configuration.Domain == "OleDB")
                {
                    SilverQueryBuilder qb = new SilverQueryBuilder("MSSQLSERVER");
                    qb.SqlPredicateComment = "LookUp";
                    qb.AppendSelect("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + lookUp.Configuration.Domains.OleDB.DataKeyColumnName + "]");
                    if (lookUp.Configuration.Domains.OleDB.DisplayDataColumnName.Length > 0)
                    {
                        string sel = "";
                        if (lookUp.Configuration.Domains.OleDB.DisplayDataColumnName.Contains(";"))
                        {
                            foreach (string s in lookUp.Configuration.Domains.OleDB.DisplayDataColumnName.Split(';'))
                            {
                                if (sel.Length > 0) sel += " + ' - ' + ";
                                sel += "CAST([" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + s + "] AS VARCHAR)";
                            }
                            sel = "(" + sel + ")";
                        }
                        else
                        {
                            sel = "[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + lookUp.Configuration.Domains.OleDB.DisplayDataColumnName + "]";
                        }
                        qb.AppendSelect(sel + " AS [" + lookUp.Configuration.Domains.OleDB.DisplayDataColumnAlias + "]");
                    }
                    if (lookUp.Configuration.Domains.OleDB.QueryExtensions != null)
                    {
                        foreach (LookUpQueryExtensionsSelectAppend leea in lookUp.Configuration.Domains.OleDB.QueryExtensions.Select.Appends)
                        {
                            qb.AppendSelect("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + leea.FieldName + "]");
                        }
                    }
                    qb.AppendFrom("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "]");
                    qb.AppendWhere("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + lookUp.Configuration.Domains.OleDB.DataKeyColumnName + "]",
                        lookUp.Configuration.Domains.OleDB.DataKeyDataType, lookUp.FieldValue, "EQ");
                    if (lookUp.Configuration.Domains.OleDB.QueryExtensions != null)
                    {
                        foreach (LookUpQueryExtensionsWhereAppend leewa in lookUp.Configuration.Domains.OleDB.QueryExtensions.Where.Appends)
                        {
                            if (leewa.FieldValue.Trim().Length > 0)
                                qb.AppendWhere("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + leewa.FieldName + "]",
                                    leewa.DataType, leewa.FieldValue, leewa.Operator);
                        }
                    }
                    try
                    {
                        OleDbConnection con = new OleDbConnection(lookUp.Configuration.Domains.OleDB.ConnectionString);
                        qb.SqlPredicateComment = "BusinessEntityList.SingleValueLookUpRetrieve";
                        OleDbCommand com = new OleDbCommand(qb.SQL, con);
                        com.Connection.Open();
                        OleDbDataAdapter da = new OleDbDataAdapter(com);
                        DataSet ds = new DataSet();
                        da.Fill(ds);
                        com.Connection.Close();
                        if (ds.Tables[0].Rows.Count == 1)
                        {
                            val = ds.Tables[0].Rows[0][lookUp.Configuration.Domains.OleDB.DisplayDataColumnAlias].ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new Core.Error("BusinessEntityList.SingleValueLookUpRetrieve" + ex.Message));
                    }
                }
                return val;
            }
        }
        /// <summary>
        /// For the three user configurations it looks up the UserControllerID property. It changes
        /// nothing on the item.
        /// </summary>
        private void FakeInjection(IBusinessEntity listItemEntity)
        {
            if (listItemEntity.Configuration.Name == "InternalSilverUser" ||
                    listItemEntity.Configuration.Name == "ExternalSilverUser" ||
                    listItemEntity.Configuration.Name == "ConsumerSilverUser")
            {
                BusinessEntityProperty unitno = listItemEntity.Properties.Find(p => p.Mapping.PropertyName == "UserControllerID");
            }
        }
        /// <summary>
        /// Takes the text after the first colon that follows the first occurrence of the name, up
        /// to the next comma or the end, then trims it and removes double quotes. For {"id": 5,
        /// "x": 1} and "id" it returns 5. A name that is not found gives an empty string.
        /// </summary>
        protected string GetPropertyValueFromJsonObjectString(string jsonObjectString, string propertyName)
        {
            string val = "";
            if (jsonObjectString.Contains(propertyName))
            {
                int i = jsonObjectString.IndexOf(propertyName);
                int j = jsonObjectString.IndexOf(":", i);
                int k = jsonObjectString.IndexOf(",", j);
                if (k > 0)
                {
                    val = jsonObjectString.Substring(j + 1, k - j - 1).Trim();
                }
                else
                {
                    val = jsonObjectString.Substring(j + 1, jsonObjectString.Length - j - 1).Trim();
                }
            }
            string doubleQuote = '"'.ToString();
            val = val.Replace(doubleQuote, "");
            return val;
        }
        /// <summary>
        /// Adds BusinessEntityList with empty name and version to the Request element. Under it go
        /// Configuration, holding an empty BusinessEntity, and then GetEntities, the shape that
        /// both repository branches fill.
        /// </summary>
        private XmlDocument NewRequestBusinessEntityListGetEntitiesMessage()
        {
            XmlDocument xd = NewRequestDocument();
            XmlNode businessEntityList = xd.CreateElement("BusinessEntityList");
            XmlAttribute name = xd.CreateAttribute("name");
            XmlAttribute version = xd.CreateAttribute("version");
            businessEntityList.Attributes.Append(name);
            businessEntityList.Attributes.Append(version);
            XmlNode getEntities = xd.CreateElement("GetEntities");
            XmlNode configuration = xd.CreateElement("Configuration");
            businessEntityList.AppendChild(configuration);
            businessEntityList.AppendChild(getEntities);
            xd.DocumentElement.SelectSingleNode("Request").AppendChild(businessEntityList);
            XmlNode be = xd.CreateElement("BusinessEntity");
            configuration.AppendChild(be);
            return xd;
        }
        /// <summary>
        /// Returns the message root with a Request element whose two address attributes are empty.
        /// The repository branches overwrite them before sending.
        /// </summary>
        private XmlDocument NewRequestDocument()
        {
            XmlDocument xmlDocument = new XmlDocument();
            string messageXml = "<?xml version='1.0' encoding='UTF-8' ?><SilverEntityServerMessage>" +
                "<Request silverConfigurationServerAddress='' silverBusinessControllerConfigurationFileName='' /></SilverEntityServerMessage>";
            xmlDocument.LoadXml(messageXml);
            return xmlDocument;
        }
        /// <summary>
        /// Everything from the first "&lt;script " onward is removed before the text is loaded, so
        /// only the part before that tag has to be well-formed XML.
        /// </summary>
        private XmlDocument GetESERepositoryResponseDocument(String receivedFromESERepository)
        {
            string scriptTag = "<script ";
            int index = receivedFromESERepository.IndexOf(scriptTag);
            if (index >= 0)
                receivedFromESERepository = receivedFromESERepository.Remove(index);
            XmlDocument responseMessage = new XmlDocument();
            responseMessage.LoadXml(receivedFromESERepository);
            return responseMessage;
        }
        /// <summary>
        /// Resolves column names for the SQL branch. It maps each base entity mapping name to its
        /// domain, picks the OleDB or ESE column of a property by that domain, and qualifies the
        /// column with the table qualifiers built in GetEntities.
        /// </summary>
        private class DomainHelper
        {
            Silver.Configuration.BusinessEntityConfiguration entityConfiguration = null;
            Dictionary<string, SQLQualifiers> tableQualifiers = null;
            Dictionary<string, string> baseEntityDomains = null;
            public DomainHelper(Silver.Configuration.BusinessEntityConfiguration entityConfiguration, Dictionary<string, SQLQualifiers> tableQualifiers)
            {
                this.entityConfiguration = entityConfiguration;
                this.tableQualifiers = tableQualifiers;
                baseEntityDomains = new Dictionary<string, string>();
                foreach(Silver.Configuration.BaseEntityConfigurationMapping bm in entityConfiguration.BaseEntityMappings)
                {
                    baseEntityDomains.Add(bm.Name, bm.BaseEntity.Domain);
                }
            }
            /// <summary>
            /// An unknown base entity name returns an empty domain, which makes DataColumnName
            /// return an empty column name.
            /// </summary>
            public string GetDomain(string baseEntityName)
            {
                if (baseEntityDomains.ContainsKey(baseEntityName))
                    return baseEntityDomains[baseEntityName];
                else 
                    return "";
            }
            /// <summary>
            /// Each overload goes down to the base property mapping, so business properties,
            /// business mappings and base properties all resolve the same way.
            /// </summary>
            public string DataColumnName(BusinessEntityProperty bep)
            {
                return DataColumnName(bep.Mapping.Base);
            }
            public string DataColumnName(Silver.Configuration.BusinessEntityPropertyMapping bepm)
            {
                return DataColumnName(bepm.Base);
            }
            public string DataColumnName(BaseEntityProperty bep)
            {
                return DataColumnName(bep.Mapping);
            }
            /// <summary>
            /// The column is chosen by the domain of the base entity that owns the mapping. Any
            /// other domain gives an empty string.
            /// </summary>
            public string DataColumnName(Silver.Configuration.BaseEntityPropertyMapping bepm)
            {
                string colname = "";
                switch (GetDomain(bepm.BaseEntityName))
                {
                    case "OleDB":
                        colname = bepm.Domains.OleDB.DataColumnName;
                        break;
                    case "ESE":
                        colname = bepm.Domains.ESE.DataColumnName;
                        break;
                }
                return colname;
            }

            public string QualifyColumnName(BusinessEntityProperty bep, SilverQueryBuilder qb)
            {
                return QualifyColumnName(bep.Mapping.Base, qb);

            }
            public string QualifyColumnName(Silver.Configuration.BusinessEntityPropertyMapping bepm, SilverQueryBuilder qb)
            {
                return QualifyColumnName(bepm.Base, qb);
            }
            /// <summary>
            /// An empty column name gives an empty result, with no qualification. Otherwise the
            /// column is qualified with the base entity's table qualifiers, or with its plain name
            /// when it has none.
            /// </summary>
            public string QualifyColumnName(Silver.Configuration.BaseEntityPropertyMapping bepm, SilverQueryBuilder qb)
            {
                string dcn = this.DataColumnName(bepm);
                string retval = "";
                if (dcn.Length > 0)
                {
                    if (tableQualifiers.ContainsKey(bepm.BaseEntityName))
                        retval = qb.SQLNameQualifier.QualifyColumnName(tableQualifiers[bepm.BaseEntityName], dcn);
                    else
                        retval = qb.SQLNameQualifier.QualifyColumnName(bepm.BaseEntityName, dcn);
                }
                return retval;
            }
        }
    }
}
