/*
 * Holds one configured entity: its property values, system properties, errors and the settings
 * object for its data source. Setting Configuration is the central step, because it creates the
 * settings object that matches the configured domain string and appends one BaseEntityProperty per
 * configured property mapping. The constructors chain so that the parameterless one always runs
 * first and creates every collection before Configuration is assigned, and the key-taking
 * constructor then calls Fetch. Both Fetch overloads report failures by adding to Errors instead
 * of throwing.
 */
using Silver.Basement;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Rules.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Xml.Serialization;

namespace Silver.BusinessEntities
{
    [Serializable()]
    public class BaseEntity : IBaseEntity, IRuleBaseEntity
    {
        /// <summary>
        /// Configuration's setter appends to this list, so it must already exist when Configuration
        /// is assigned.
        /// </summary>
        protected BaseEntityProperties properties;
        protected BaseEntityProperties systemProperties;
        protected Errors errors;
        protected BaseEntityDomains domains;

        /// <summary>
        /// These three fields are NonSerialized, so after binary deserialization they are null
        /// until reassigned, and reading Domain, Behaviour or ConfigurationName then throws.
        /// </summary>
        [NonSerialized]
        protected BaseEntityPropertyMappings propertyMappings;
        [NonSerialized]
        protected DataBinder mapper;
        [NonSerialized]
        protected BaseEntityConfigurationMapping configuration;

        /// <summary>
        /// Null means the promoted-name set has not been built yet; PromotedProperties builds it on
        /// first read.
        /// </summary>
        protected HashSet<string> promotedProperties = null;
        protected bool autoCreate = false;

        /// <summary>
        /// Creates every collection up front so the other constructors and the Configuration setter
        /// can add to them.
        /// </summary>
        public BaseEntity()
        {
            this.mapper = new DataBinder();
            this.properties = new BaseEntityProperties();
            this.systemProperties = new BaseEntityProperties();
            this.propertyMappings = new BaseEntityPropertyMappings();
            this.domains = new BaseEntityDomains();
            this.errors = new Errors();
        }

        /// <summary>
        /// The chained this() runs first, so Properties exists when the Configuration setter adds
        /// the mapped properties.
        /// </summary>
        public BaseEntity(BaseEntityConfigurationMapping baseEntityConfigMapping) : this()
        {
            this.Configuration = baseEntityConfigMapping;
        }

        /// <summary>
        /// Chains through the configuration constructor, so the domain settings and properties are
        /// in place before Fetch reads Configuration.BaseEntity.Domain.
        /// </summary>
        public BaseEntity(string primaryKeyValue, BaseEntityConfigurationMapping baseEntityConfigMapping) : this(baseEntityConfigMapping)
        {
            this.Fetch(primaryKeyValue);
        }


        /// <summary>
        /// A null entity is not thrown; it is recorded as an Error and the call returns.
        /// </summary>
        public virtual void Fetch(IBusinessEntity masterEntity)
        {
            if (masterEntity != null)
            {
                if (this.Domain == "ESERepository")
                {

                }
            }
            else
            {
                this.errors.Add(new Error("BusinessEntity null-reference on Fetch"));
            }
        }


        /// <summary>
        /// Any exception, including one from a null Configuration, is caught and added to Errors
        /// with the prefix "BaseEntity.Fetch: ", so callers must check Errors to learn of a
        /// failure.
        /// </summary>
        public virtual void Fetch(object primaryKeyValue)
        {
            try
            {
                // The comparison is exact and case-sensitive; a domain string that matches no case
                // does nothing.
                switch (this.Configuration.BaseEntity.Domain)
                {
                    case "ESERepository":

                        break;

                    case "Panoramio":

                        break;

                    case "OleDB":

                        break;

                    case "OData":

                        break;

                    case "ESE":

                        break;
                }
            }
            catch (Exception e)
            {
                errors.Add(new Error("BaseEntity.Fetch: " + e.Message));
            }
        }



        public string Behaviour
        {
            get
            {
                return this.Configuration.Behaviour;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against "Main".
        /// </summary>
        public bool BehaviourIsMain
        {
            get => this.Behaviour == "Main";
        }

        /// <summary>
        /// Exact, case-sensitive match against the literal "Synched".
        /// </summary>
        public bool BehaviourIsSynced
        {
            get => this.Behaviour == "Synched";
        }

        public string Domain
        {
            get
            {
                return this.Configuration.BaseEntity.Domain;
            }
        }



        public BaseEntityProperties Properties
        {
            get
            {
                return this.properties;
            }
            set
            {
                this.properties = value;
            }
        }

        /// <summary>
        /// Builds a new list on every read by casting each property; since BaseEntityProperty
        /// implements IRuleBaseEntityProperty no element becomes null, and changes to the returned
        /// list do not reach the entity.
        /// </summary>
        List<Rules.Interfaces.IRuleBaseEntityProperty> IRuleBaseEntity.Properties
        {
            get { return properties.Select(p => p as IRuleBaseEntityProperty).ToList(); }
        }

        /// <summary>
        /// Built once from the properties whose Promoted flag is true, keyed by the mapping's
        /// property name; for example, promoted A and C with unpromoted B give {"A", "C"}. The
        /// cache is never reset, so later flag or list changes are not reflected, and duplicate
        /// names collapse to one entry.
        /// </summary>
        public HashSet<string> PromotedProperties
        {
            get
            {
                if (this.promotedProperties == null)
                {
                    this.promotedProperties = new HashSet<string>();

                    IEnumerable<BaseEntityProperty> promotedProperties = properties.Where(p => p.Promoted == true);

                    foreach (BaseEntityProperty promotedProperty in promotedProperties)
                    {
                        this.promotedProperties.Add(promotedProperty.Mapping.BaseEntityPropertyName);
                    }
                }

                return this.promotedProperties;
            }
        }

        public Errors Errors
        {
            get
            {
                return this.errors;
            }
        }



        [XmlIgnore]
        public DataBinder DataBinder
        {
            get
            {
                return this.mapper;
            }
        }

        [XmlIgnore]
        public BaseEntityPropertyMappings PropertyMappings
        {
            get
            {
                return this.propertyMappings;
            }
            set
            {
                this.propertyMappings = value;
            }
        }




        /// <summary>
        /// The value must be non-null with a BaseEntity, since the setter reads its Domain at once.
        /// Each assignment appends another full set of properties without clearing the list, and
        /// settings objects made for an earlier domain stay in Domains. Domain strings other than
        /// the five listed leave Domains unchanged.
        /// </summary>
        [XmlIgnore]
        public virtual BaseEntityConfigurationMapping Configuration
        {
            get
            {
                return this.configuration;
            }
            set
            {
                this.configuration = value;

                if (this.configuration.BaseEntity.Domain == "ESERepository")
                    this.domains.ESERepository = new BaseEntityDomainESERepository();

                if (this.configuration.BaseEntity.Domain == "ESCRepository")
                    this.domains.ESCRepository = new BaseEntityDomainESCRepository();

                if (this.configuration.BaseEntity.Domain == "OleDB")
                    this.domains.OleDB = new BaseEntityDomainOleDB();

                if (this.configuration.BaseEntity.Domain == "OData")
                    this.domains.OData = new BaseEntityDomainOData();

                if (this.configuration.BaseEntity.Domain == "ESE")
                    this.domains.ESE = new BaseEntityDomainESE();

                // Adds one property per mapping, in the mapping order.
                foreach (BaseEntityPropertyMapping baseEntityPropertyMapping in this.configuration.BaseEntity.PropertyMappings)
                {
                    this.Properties.Add(new BaseEntityProperty(baseEntityPropertyMapping));
                }
            }
        }

        [XmlIgnore]
        public BaseEntityProperties SystemProperties
        {
            get
            {
                return this.systemProperties;
            }
        }

        public BaseEntityDomains Domains
        {
            get
            {
                return this.domains;
            }
            set
            {
                this.domains = value;
            }
        }

        public string ConfigurationName
        {
            get
            {
                return this.Configuration.Name;
            }
        }

        /// <summary>
        /// Only stored and returned; nothing in this class reads it.
        /// </summary>
        public bool AutoCreate { get => this.autoCreate; set => this.autoCreate = value; }
    }
}
