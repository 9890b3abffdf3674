using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Silver.BusinessEntities;
using Silver.Cache;
using Silver.Configuration;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Example
{
    /// <summary>
    /// The library's caller: loads the configuration from the XML files in a folder, hands in what the
    /// library asks of its host (entity construction, access tokens, web client failures) and creates
    /// the business objects per domain. Settings such as {database} in the XML are replaced first.
    /// Data object caches are left to each entity (created per fetch), so a read after a write sees it.
    /// </summary>
    public class Host : IControllerMethods, IUserAccessTokenProvider, IWebClientExceptionHandler
    {
        public SilverSolutionConfiguration Solution;
        public List<BaseEntityConfiguration> BaseEntities;
        public List<BusinessEntityConfiguration> Entities;
        public List<SilverBusinessEntityListConfiguration> Lists;
        public SilverBusinessObjects BusinessObjects = new SilverBusinessObjects();
        public BusinessEntityProperties SecurityProperties = new BusinessEntityProperties();

        private readonly string folder;
        private readonly Dictionary<string, string> settings;

        public Host(string folder, Dictionary<string, string> settings)
        {
            this.folder = folder;
            this.settings = settings;

            SilverApplicationConfiguration application = Load<SilverApplicationConfiguration>("Application.xml", null);
            SilverApplicationConfiguration.StaticApplicationConfiguration = application;
            Solution = application.Solutions[0];
            BaseEntities = LoadAll<BaseEntityConfiguration>("BaseEntities");
            Entities = LoadAll<BusinessEntityConfiguration>("Entities");
            Lists = LoadAll<SilverBusinessEntityListConfiguration>("Lists");

            // The XML names a base entity, a base property or an entity by name; join the names to their definitions.
            foreach (BusinessEntityConfiguration entity in Entities)
            {
                foreach (BaseEntityConfigurationMapping mapping in entity.BaseEntityMappings)
                {
                    mapping.BaseEntity = BaseEntities.Find(p => p.Name == mapping.BaseEntity.Name);
                }
                foreach (BusinessEntityPropertyMapping propertyMapping in entity.PropertyMappings)
                {
                    propertyMapping.Base = BaseEntities.Find(p => p.Name == propertyMapping.Base.BaseEntityName)
                        .PropertyMappings.Find(p => p.BaseEntityPropertyName == propertyMapping.Base.BaseEntityPropertyName);
                }
            }
            foreach (SilverBusinessEntityListConfiguration list in Lists)
            {
                list.Base.EntityConfiguration = Entity(list.Base.EntityConfiguration.Name);
                list.EntityConfiguration = new SilverBusinessEntityConfiguration { Name = list.Base.EntityConfiguration.Name, Base = list.Base.EntityConfiguration };
            }

            foreach (BusinessObjectConfiguration configuration in LoadAll<BusinessObjectConfiguration>("BusinessObjects"))
            {
                switch (configuration.Domain)
                {
                    case "OleDB":
                        BusinessObjects.Add(new SilverOleDBBusinessObject(configuration, null, this));
                        break;
                    case "OData":
                        BusinessObjects.Add(new SilverODataBusinessObject(configuration, null, this, this));
                        break;
                    case "ESERepository":
                        BusinessObjects.Add(new SilverESERepositoryBusinessObject(configuration));
                        break;
                    case "ESCRepository":
                        BusinessObjects.Add(new SilverESCRepositoryBusinessObject(configuration));
                        break;
                }
            }
        }

        public BusinessEntityConfiguration Entity(string name)
        {
            return Entities.Find(p => p.Name == name);
        }

        /// <summary>
        /// A session property as the security checks read it (UserHID, SilverUserID, AccessControllerType, ...).
        /// </summary>
        public void SetSessionProperty(string name, object value)
        {
            BusinessEntityProperty property = SecurityProperties.Find(p => p.Mapping.PropertyName == name);
            if (property == null)
            {
                BusinessEntityPropertyMapping mapping = new BusinessEntityPropertyMapping { PropertyName = name };
                mapping.Base.DataType = "string";
                property = new BusinessEntityProperty(mapping);
                // Basement calls take an untyped session value's type from its base mapping.
                property.Base.Mapping = mapping.Base;
                SecurityProperties.Add(property);
            }
            property.Value = value;
        }

        /// <summary>
        /// The recipe of BusinessEntityList.InstantiateBusinessEntity: the host's session and tokens, one base
        /// entity per mapping, then the configuration.
        /// </summary>
        public IBusinessEntity InstantiateBusinessEntity(BusinessEntityConfiguration businessEntityConfig, bool addNew)
        {
            BusinessEntity entity = new BusinessEntity(businessEntityConfig, addNew);
            entity.SessionSecurityProperties = SecurityProperties;
            entity.SolutionConfiguration = Solution;
            entity.UserAccessTokenProvider = this;
            entity.WebClientExceptionHandler = this;
            foreach (BaseEntityConfigurationMapping mapping in businessEntityConfig.BaseEntityMappings)
            {
                BaseEntity baseEntity = new BaseEntity(mapping);
                if (baseEntity.Domain == "OData")
                {
                    // An OData base entity's address is that of the business object that serves it.
                    BusinessObjectConfigurationDomainsOData domain = BusinessObject(baseEntity).Configuration.Domains.OData;
                    baseEntity.Domains.OData.ServiceRootURL = domain.ServiceRootURL;
                    baseEntity.Domains.OData.ResourcePath = domain.ResourcePath;
                }
                entity.BaseEntities.Add(baseEntity);
            }
            entity.Configuration = businessEntityConfig;
            return entity;
        }

        public BusinessEntity NewEntity(string name)
        {
            return (BusinessEntity)InstantiateBusinessEntity(Entity(name), true);
        }

        public BusinessEntity Fetch(string name, string primaryKeyValue)
        {
            BusinessEntity entity = NewEntity(name);
            // A screen shows every lookup's display value.
            entity.IncludeAllLookUpValues = true;
            entity.Fetch(primaryKeyValue, BusinessObjects, null, false, false);
            return entity;
        }

        /// <summary>
        /// A list as the controller sets it up: the list and entity configurations, and a base list that
        /// builds its rows through the host's controller methods, security properties, token provider and
        /// web client error handler.
        /// </summary>
        public SilverBusinessEntityList NewList(string listName)
        {
            SilverBusinessEntityListConfiguration configuration = Lists.Find(p => p.Name == listName);
            SilverBusinessEntityList list = new SilverBusinessEntityList();
            list.Configuration = configuration;
            list.EntityConfiguration = configuration.EntityConfiguration;
            list.Base = new BusinessEntityList(configuration.EntityConfiguration.Base);
            list.Base.Name = configuration.Name;
            list.Base.ListConfiguration = configuration.Base;
            list.Base.ControllerMethods = this;
            list.Base.SecurityProperties = SecurityProperties;
            list.Base.DataObjectCacheController = new SilverDataObjectCacheController();
            list.Base.UserAccessTokenProvider = this;
            list.Base.WebClientExceptionHandler = this;
            return list;
        }

        /// <summary>
        /// An empty entity of the list's entity configuration, made into a search entity for that list.
        /// </summary>
        public SilverBusinessEntity NewSearchEntity(SilverBusinessEntityListConfiguration configuration)
        {
            SilverBusinessEntity search = new SilverBusinessEntity(configuration.EntityConfiguration);
            search.BusinessObjects = BusinessObjects;
            search.Data = InstantiateBusinessEntity(configuration.EntityConfiguration.Base, false);
            return search.MakeSearchEntity(configuration);
        }

        public ISilverBusinessObject BusinessObject(IBaseEntity baseEntity)
        {
            return BusinessObjects.Find(p => p.Name == baseEntity.Configuration.BaseEntity.BusinessObjectName && p.Configuration.Domain == baseEntity.Domain);
        }

        public SilverUserAccessToken GetUserAccessToken(string domain, object identifier)
        {
            SilverUserAccessToken token = new SilverUserAccessToken { Domain = domain, Identifier = Convert.ToString(identifier), SolutionName = Solution.Name, AccessToken = "example-token" };
            // A token for one of the solution's OData domains carries that domain's type and authorization profile.
            SilverSolutionDomainOData odata = Solution.Domains.OData.Find(p => p.Identifier == token.Identifier);
            if (odata != null)
            {
                token.ODataType = odata.ODataType;
                token.AuthorizationProfileId = odata.AuthorizationProfileId;
            }
            return token;
        }

        public void HandleException(Uri uri, Exception exception)
        {
            Program.Print("web client", uri + ": " + exception.Message);
        }

        /// <summary>
        /// The items of every file named Kind.xml or Kind.*.xml (root element Kind), in file name order.
        /// </summary>
        private List<T> LoadAll<T>(string kind)
        {
            List<T> items = new List<T>();
            List<string> files = new List<string>(Directory.GetFiles(folder, kind + ".*xml"));
            files.Sort(StringComparer.Ordinal);
            foreach (string file in files)
            {
                items.AddRange(Load<List<T>>(Path.GetFileName(file), kind));
            }
            return items;
        }

        private T Load<T>(string fileName, string root)
        {
            string text = File.ReadAllText(Path.Combine(folder, fileName));
            foreach (KeyValuePair<string, string> setting in settings)
            {
                text = text.Replace("{" + setting.Key + "}", setting.Value);
            }
            XmlSerializer serializer = root == null ? new XmlSerializer(typeof(T)) : new XmlSerializer(typeof(T), new XmlRootAttribute(root));
            using (StringReader reader = new StringReader(text))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
