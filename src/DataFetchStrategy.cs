/*
 * Decides, per business entity list configuration, which base entities, domain properties and
 * property mappings can be fetched together, and caches that decision per solution. The static
 * GetDataFetchStrategy overloads look up a strategy by list name in the solution's cache. On a
 * miss they construct one and run EvaluateStrategy before storing it. EvaluateStrategy starts from
 * the main base entity, adds each synced base entity whose domain is compatible and whose foreign
 * keys resolve, then checks query extensions and security names against the collected mappings.
 * Results are held in a DataFetchStrategyComponents object and problems in an Errors list, both
 * exposed as properties, and later copy-action checks resolve property names against the same
 * components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Silver.Cache;
using Silver.Cache.Interfaces;
using Silver.Configuration;
using Silver.Core;
using Silver.Models;

namespace Silver.BusinessEntities
{
    /// <summary>
    /// Implements ICacheable so an evaluated instance can be stored in DataFetchStrategyCache. The
    /// fields below keep the configurations it was built from and the state that EvaluateStrategy
    /// fills in.
    /// </summary>
    public class DataFetchStrategy : ICacheable
    {
        /// <summary>
        /// Returns the cached strategy for a Silver list configuration, or builds, evaluates and
        /// caches a new one. The instance is stored whether or not EvaluateStrategy succeeded, so a
        /// failed evaluation is returned as is on later calls. Callers must read Errors rather than
        /// expect a fresh evaluation.
        /// </summary>
        public static DataFetchStrategy GetDataFetchStrategy(string solutionName, SilverBusinessEntityListConfiguration listConfiguration)
        {
            DataFetchStrategy result = null;
            // De cache instellen per oplossing
            ICacheable cacheable = DataFetchStrategyCache.GetCache(solutionName).Get("SBELC:" + listConfiguration.Name);
            // A cache hit is cast back to DataFetchStrategy, since the cache holds ICacheable
            // entries.
            if ( cacheable != null)
                result = (DataFetchStrategy)cacheable;
            else
            {
                result = new DataFetchStrategy(listConfiguration);
                result.EvaluateStrategy();
                DataFetchStrategyCache.GetCache(solutionName).Add("SBELC:" + listConfiguration.Name, result);
            }
            return result;
        }
        /// <summary>
        /// Same lookup for a plain BusinessEntityListConfiguration. Its key uses the 'BELC:' prefix
        /// rather than 'SBELC:', so it never collides with an entry stored by the Silver overload
        /// for an equally named list in the same solution cache.
        /// </summary>
        public static DataFetchStrategy GetDataFetchStrategy(string solutionName, BusinessEntityListConfiguration listConfiguration)
        {
            DataFetchStrategy result = null;
            // De cache instellen per oplossing
            ICacheable cacheable = DataFetchStrategyCache.GetCache(solutionName).Get("BELC:" + listConfiguration.Name);
            if (cacheable != null)
                result = (DataFetchStrategy)cacheable;
            else
            {
                result = new DataFetchStrategy(listConfiguration);
                result.EvaluateStrategy();
                DataFetchStrategyCache.GetCache(solutionName).Add("BELC:" + listConfiguration.Name, result);
            }
            return result;
        }
        /// <summary>
        /// Null when the strategy was built from a plain list configuration. EvaluateStrategy then
        /// skips the Silver query-extension checks.
        /// </summary>
        private SilverBusinessEntityListConfiguration silverBusinessEntityListConfiguration = null;
        private BusinessEntityListConfiguration businessEntityListConfiguration = null;
        /// <summary>
        /// Source of the base-entity mappings, property mappings, security settings and solution
        /// name used throughout evaluation.
        /// </summary>
        private BusinessEntityConfiguration businessEntityConfiguration = null;
        private SilverCopyActionConstraints silverCopyActionConstraints = null;
        /// <summary>
        /// Filled by EvaluateStrategy. Its three lists are cleared and rebuilt on each call, so
        /// re-evaluating the same instance does not accumulate entries.
        /// </summary>
        private DataFetchStrategyComponents components = new DataFetchStrategyComponents();
        /// <summary>
        /// Collects evaluation problems. GetDomainProperties and the Check methods append to it,
        /// and EvaluateStrategy's boolean result is whether it is empty.
        /// </summary>
        private Errors errors = new Errors();
        /// <summary>
        /// The entity configuration comes from the Base of the Silver list's own
        /// EntityConfiguration when one is set, otherwise from the base list configuration.
        /// </summary>
        public DataFetchStrategy(SilverBusinessEntityListConfiguration listConfiguration)
        {
            silverBusinessEntityListConfiguration = listConfiguration;
            businessEntityListConfiguration = listConfiguration.Base;
            businessEntityConfiguration = listConfiguration.EntityConfiguration != null ? listConfiguration.EntityConfiguration.Base : listConfiguration.Base.EntityConfiguration;
        }
        /// <summary>
        /// No Silver configuration is kept here, so only the base list's query extensions are
        /// checked.
        /// </summary>
        public DataFetchStrategy(BusinessEntityListConfiguration listConfiguration)
        {
            silverBusinessEntityListConfiguration = null;
            businessEntityListConfiguration = listConfiguration;
            businessEntityConfiguration = listConfiguration.EntityConfiguration;
        }
        /// <summary>
        /// Builds the components and reports whether the configuration can be fetched as one
        /// strategy. It adds the main base entity, then the synced ones, and then, only when no
        /// errors were raised so far, checks query extensions and security names. It returns true
        /// only if errors is empty at the end.
        /// </summary>
        public bool EvaluateStrategy()
        {
            // get the main baseentity from the BusinessEntityConfiguration
            BaseEntityConfigurationMapping mainBaseConfig = businessEntityConfiguration.BaseEntityMappings.Find(p => p.BehaviourIsMain == true);
            // Errors from a previous evaluation of this instance are dropped before new ones are
            // collected.
            errors.Clear();
            // make the properties list of the main baseentity and add it the the components
            SilverDomainPropertiesBase mainProperties = GetDomainProperties(mainBaseConfig);
            // Errors that GetDomainProperties added for a main entity whose domain it found are
            // discarded; a main domain missing from the solution stays reported.
            if (mainProperties != null)
                errors.Clear();
            // firstly, the main baseentity is added as a start point
            components.DomainProperties.Clear();
            // The main entity's properties, mapping and property mappings are placed first in each
            // list. Later lookups by plain property name therefore find a main-entity property
            // before a synced entity's property of the same name.
            components.DomainProperties.Add(mainProperties);
            components.BaseEntityMappings.Clear();
            components.BaseEntityMappings.Add(mainBaseConfig);
            components.PropertyMappings.Clear();
            // Only property mappings whose base entity name equals the main mapping's Name are
            // taken. These are what the synced entities' foreign keys are first matched against
            // below.
            components.PropertyMappings.AddRange(businessEntityConfiguration.PropertyMappings.FindAll(p => p.Base.BaseEntityName == mainBaseConfig.Name));

            // check if the synched entities have any of the 'bad ones' ,and finally, check if the propertymappings have  'bad ones'
            foreach (BaseEntityConfigurationMapping synchedBaseConfig in businessEntityConfiguration.BaseEntityMappings.FindAll(p => p.BehaviourIsSynced == true).OrderBy(p => p.CrudPosition))
            {
                // make a synched properties and check if databases are compatible
                SilverDomainPropertiesBase synchedProperties = GetDomainProperties(synchedBaseConfig);
                // Without the domain properties of both (a missing domain's error is recorded)
                // there is nothing to compare.
                if (mainProperties == null || synchedProperties == null)
                    continue;
                // find related propertymappings
                List<BusinessEntityPropertyMapping> relatedPropertyMappings = businessEntityConfiguration.PropertyMappings.FindAll(p => p.Base.BaseEntityName == synchedBaseConfig.Name);

                // synchBase is not compatible with main
                bool databasesCompatible = mainProperties.Compatible(synchedProperties);
                // An incompatible synced entity gets at most one error, for the first category
                // found in this order: search, signature, order-by, group-by. If none of its
                // mappings falls in a category, no error is added and the entity is simply left
                // out of the components.
                if (databasesCompatible == false)
                {
                    if (relatedPropertyMappings.Any(p => IsSearchProperty(p)))
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Synched Base-entity {0} has search properties", synchedBaseConfig.Name)));
                    else if (relatedPropertyMappings.Any(p => IsSignature(p)))
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Synched Base-entity {0} has signature properties", synchedBaseConfig.Name)));
                    else if (relatedPropertyMappings.Any(p => IsOrderByProperty(p)))
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Synched Base-entity {0} has orderby properties", synchedBaseConfig.Name)));
                    else if (relatedPropertyMappings.Any(p => IsGroupByProperty(p)))
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Synched Base-entity {0} has groupby properties", synchedBaseConfig.Name)));
                }

                // A compatible synced entity joins only if every foreign-key segment names,
                // through SynchMasterPropertyName, a property already in components. Entities are
                // visited by ascending CrudPosition and added as they pass, so one can join on a
                // property of an earlier synced entity. For example, C keyed on B's property
                // passes only if B has the lower CrudPosition. With no foreign-key mappings All is
                // true and the entity is added.
                if (databasesCompatible == true)
                {
                    // find properties used in a join
                    var foreignKeyFields = relatedPropertyMappings.FindAll(p => IsForeignKeyProperty(p));
                    // any which we can not join with the main, 
                    if (foreignKeyFields.All(p => components.PropertyMappings.Any(mp => mp.PropertyName == p.SynchMasterPropertyName)) == true)
                    {
                        // add
                        if (components.FindDomainProperties(synchedProperties.Identifier) == null)
                            components.DomainProperties.Add(synchedProperties);
                        // The base and property mappings are added even when a domain with the
                        // same identifier was already present, so several base entities can share
                        // one domain entry.
                        components.BaseEntityMappings.Add(synchedBaseConfig);
                        components.PropertyMappings.AddRange(relatedPropertyMappings);
                    }
                    else
                    {
                        // key field can not be joined
                        errors.Add(new Error("DataFetchStrategy.Evaluate: Foreign key properties can not be resolved"));
                    }
                }
            }
            // check others
            if (errors.Count == 0)
            {
                // For each domain kind the base list's query extensions are checked, and those of
                // the Silver list as well when one is present.
                if (businessEntityListConfiguration != null)
                    CheckQueryExtensions(businessEntityListConfiguration.Domains.ESE.QueryExtensions);
                if (businessEntityListConfiguration != null)
                    CheckQueryExtensions(businessEntityListConfiguration.Domains.OleDB.QueryExtensions);
                if (businessEntityListConfiguration != null)
                    CheckQueryExtensions(businessEntityListConfiguration.Domains.OData.QueryExtensions);
                if (silverBusinessEntityListConfiguration != null)
                    CheckQueryExtensions(silverBusinessEntityListConfiguration.Domains.ESE.QueryExtensions);
                if (silverBusinessEntityListConfiguration != null)
                    CheckQueryExtensions(silverBusinessEntityListConfiguration.Domains.OleDB.QueryExtensions);
                if (silverBusinessEntityListConfiguration != null)
                    CheckQueryExtensions(silverBusinessEntityListConfiguration.Domains.OData.QueryExtensions);
                // Every security filter and exception must name a property that resolves in the
                // collected components, in plain or 'Base.Property' form. Each unresolved name
                // adds one error.
                foreach (BusinessEntitySecurityFilter filter in businessEntityConfiguration.Security.Filters)
                {
                    BusinessEntityPropertyMapping propertyMapping = components.FindPropertyMapping(filter.BusinessEntityProperty);
                    if (propertyMapping == null)
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Property '{0}' can not be used in BusinessEntitySecurityFilters", filter.BusinessEntityProperty)));
                }
                foreach (BusinessEntitySecurityException exception in businessEntityConfiguration.Security.Exceptions)
                {
                    BusinessEntityPropertyMapping propertyMapping = components.FindPropertyMapping(exception.BusinessEntityProperty);
                    if (propertyMapping == null)
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Property '{0}' can not be used in BusinessEntitySecurityFilters", exception.BusinessEntityProperty)));
                }
            }
            return (errors.Count == 0);
        }
        /// <summary>
        /// With a list supplied, appends one error per constraint whose property does not resolve,
        /// then returns whether the list is empty. Errors already in the caller's list therefore
        /// also make it return false. With a null list it falls back to the overload that only
        /// reports a boolean. A null constraints collection adds nothing.
        /// </summary>
        public bool EvaluateCopyActionConstraints(SilverCopyActionConstraints constraints, Errors errors)
        {
            if (errors == null)
                return EvaluateCopyActionConstraints(constraints);
            else
            {
                if (constraints != null)
                {
                    foreach (SilverCopyActionConstraint constraint in constraints)
                    {
                        BusinessEntityPropertyMapping propertyMapping = components.FindPropertyMapping(constraint.PropertyName);
                        if (propertyMapping == null)
                        {
                            errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Property '{0}' can not be used in SilverCopyActionConstraints", constraint.PropertyName)));
                        }
                    }
                }
                return (errors.Count == 0);
            }
        }
        /// <summary>
        /// Checks constraints without recording anything. It returns false at the first constraint
        /// whose property name does not resolve in the components, and true otherwise or for null
        /// constraints.
        /// </summary>
        public bool EvaluateCopyActionConstraints(SilverCopyActionConstraints constraints)
        {
            if (constraints != null)
            {
                foreach (SilverCopyActionConstraint constraint in constraints)
                {
                    BusinessEntityPropertyMapping propertyMapping = components.FindPropertyMapping(constraint.PropertyName);
                    if (propertyMapping == null)
                    {
                        if (errors != null)
                            return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Resolves the domain properties for one base-entity mapping and copies their Errors into
        /// this instance's errors. It returns null when the configured identifier is not in the
        /// solution, adding an error. It also returns null when the domain kind is none of ESE,
        /// OleDB or OData, adding nothing.
        /// </summary>
        private SilverDomainPropertiesBase GetDomainProperties(BaseEntityConfigurationMapping baseEntityConfigurationMapping)
        {
            SilverDomainPropertiesBase result = null;
            // An entity without a solution name uses the application's user database, built here
            // as an OleDB domain from the static application configuration. The mapping argument
            // is not consulted on this path.
            if (businessEntityConfiguration.SolutionName == "")
            {
                SilverSolutionDomainOleDB domainOleDB = new SilverSolutionDomainOleDB();
                domainOleDB.Identifier = SilverApplicationConfiguration.StaticApplicationConfiguration.UserDatabaseIdentifier;
                domainOleDB.ConnectionString = SilverApplicationConfiguration.StaticApplicationConfiguration.UserDatabaseConnectionString;
                domainOleDB.OleDBType = SilverApplicationConfiguration.StaticApplicationConfiguration.UserDatabaseOleDBType;
                SilverOleDBProperties domainProperties = (SilverOleDBProperties)SilverDomainPropertiesBase.GetDomainPropertiesBase(businessEntityConfiguration.SolutionName, "OleDB", domainOleDB.Identifier);
                domainProperties.GetProperties(domainOleDB);
                foreach (Error error in domainProperties.Errors)
                    errors.Add(error);
                result = domainProperties;
            }
            else
            {
                // The solution is found by name, and the mapping's BaseEntity.Domain picks which
                // domain list to search for the identifier the base entity configures.
                SilverSolutionConfiguration solution = SilverApplicationConfiguration.StaticApplicationConfiguration.Solutions.Find(p => p.Name == businessEntityConfiguration.SolutionName);
                switch (baseEntityConfigurationMapping.BaseEntity.Domain)
                {
                    case "ESE":
                        {
                            // ESE domains are read through the OleDB properties type, requested
                            // with the 'ESE' domain kind.
                            SilverSolutionDomainESE domainESE = solution.Domains.ESE.Find(p => p.Identifier == baseEntityConfigurationMapping.BaseEntity.Domains.ESE.Identifier);
                            if (domainESE != null)
                            {
                                SilverOleDBProperties domainProperties = (SilverOleDBProperties)SilverDomainPropertiesBase.GetDomainPropertiesBase(solution.Name, "ESE", domainESE.Identifier);
                                domainProperties.GetProperties(domainESE);
                                foreach (Error error in domainProperties.Errors)
                                    errors.Add(error);
                                result = domainProperties;
                            }
                            else
                                errors.Add(new Error(string.Format("DataFetchStrategy.GetDomainProperties: Can not find ESE-identifier configuration for [{0}]", baseEntityConfigurationMapping.BaseEntity.Domains.ESE.Identifier)));
                        }
                        break;
                    case "OleDB":
                        {
                            // OleDB base entities reference their domain through OleDBIdentifier
                            // rather than Identifier.
                            SilverSolutionDomainOleDB domainOleDB = solution.Domains.OleDB.Find(p => p.Identifier == baseEntityConfigurationMapping.BaseEntity.Domains.OleDB.OleDBIdentifier);
                            if (domainOleDB != null)
                            {
                                SilverOleDBProperties domainProperties = (SilverOleDBProperties)SilverDomainPropertiesBase.GetDomainPropertiesBase(solution.Name, "OleDB", domainOleDB.Identifier);
                                domainProperties.GetProperties(domainOleDB);
                                foreach (Error error in domainProperties.Errors)
                                    errors.Add(error);
                                result = domainProperties;
                            }
                            else
                                errors.Add(new Error(string.Format("DataFetchStrategy.GetDomainProperties: Can not find OleDB-identifier configuration for [{0}]", baseEntityConfigurationMapping.BaseEntity.Domains.OleDB.OleDBIdentifier)));
                        }
                        break;
                    case "OData":
                        {
                            SilverSolutionDomainOData domainOData = solution.Domains.OData.Find(p => p.Identifier == baseEntityConfigurationMapping.BaseEntity.Domains.OData.Identifier);
                            if (domainOData != null)
                            {
                                // OData domains use their own properties type.
                                SilverODataProperties domainProperties = (SilverODataProperties)SilverDomainPropertiesBase.GetDomainPropertiesBase(solution.Name, "OData", domainOData.Identifier);
                                domainProperties.GetProperties(domainOData);
                                foreach (Error error in domainProperties.Errors)
                                    errors.Add(error);
                                result = domainProperties;
                            }
                            else
                                errors.Add(new Error(string.Format("DataFetchStrategy.GetDomainProperties: Can not find OData-identifier configuration for [{0}]", baseEntityConfigurationMapping.BaseEntity.Domains.OData.Identifier)));
                        }
                        break;
                }
            }
            return result;
        }
        /// <summary>
        /// Checks that every property named in the Where appends, OrderBy appends and Parameters of
        /// ESE query extensions resolves in the components. A null section is skipped, and each
        /// unresolved name adds one error.
        /// </summary>
        private void CheckQueryExtensions(Silver.Configuration.ESE.BusinessEntityListQueryExtensions queryExtensions)
        {
            BusinessEntityPropertyMapping propertyMapping;
            if (queryExtensions.Where != null)
            {
                foreach (Silver.Configuration.ESE.BusinessEntityListQueryExtensionsWhereAppend append in queryExtensions.Where.Appends)
                {
                    propertyMapping = components.FindPropertyMapping(append.PropertyName);
                    if (propertyMapping == null)
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Property '{0}' can not be used in QueryExtensionsWhereAppends", append.PropertyName)));
                }
            }
            if (queryExtensions.OrderBy != null)
            {
                foreach (Silver.Configuration.ESE.BusinessEntityListQueryExtensionsOrderByAppend append in queryExtensions.OrderBy.Appends)
                {
                    propertyMapping = components.FindPropertyMapping(append.PropertyName);
                    if (propertyMapping == null)
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Property '{0}' can not be used in QueryExtensionsOrderByAppends", append.PropertyName)));
                }
            }
            if (queryExtensions.Parameters != null)
            {
                foreach (Silver.Configuration.ESE.BusinessEntityListQueryExtensionParameter parameter in queryExtensions.Parameters)
                {
                    propertyMapping = components.FindPropertyMapping(parameter.PropertyName);
                    if (propertyMapping == null)
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Property '{0}' can not be used in QueryExtensionsParameters", parameter.PropertyName)));
                }
            }
        }
        /// <summary>
        /// OleDB counterpart of the ESE check, with the same rules and messages.
        /// </summary>
        private void CheckQueryExtensions(Silver.Configuration.OleDB.BusinessEntityListQueryExtensions queryExtensions)
        {
            BusinessEntityPropertyMapping propertyMapping;
            if (queryExtensions.Where != null)
            {
                foreach (Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsWhereAppend append in queryExtensions.Where.Appends)
                {
                    propertyMapping = components.FindPropertyMapping(append.PropertyName);
                    if (propertyMapping == null)
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Property '{0}' can not be used in QueryExtensionsWhereAppends", append.PropertyName)));
                }
            }
            if (queryExtensions.OrderBy != null)
            {
                foreach (Silver.Configuration.OleDB.BusinessEntityListQueryExtensionsOrderByAppend append in queryExtensions.OrderBy.Appends)
                {
                    propertyMapping = components.FindPropertyMapping(append.PropertyName);
                    if (propertyMapping == null)
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Property '{0}' can not be used in QueryExtensionsOrderByAppends", append.PropertyName)));
                }
            }
            if (queryExtensions.Parameters != null)
            {
                foreach (Silver.Configuration.OleDB.BusinessEntityListQueryExtensionParameter parameter in queryExtensions.Parameters)
                {
                    propertyMapping = components.FindPropertyMapping(parameter.PropertyName);
                    if (propertyMapping == null)
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Property '{0}' can not be used in QueryExtensionsParameters", parameter.PropertyName)));
                }
            }
        }
        /// <summary>
        /// OData counterpart of the ESE check, with the same rules and messages.
        /// </summary>
        private void CheckQueryExtensions(Silver.Configuration.OData.BusinessEntityListQueryExtensions queryExtensions)
        {
            BusinessEntityPropertyMapping propertyMapping;
            if (queryExtensions.Where != null)
            {
                foreach (Silver.Configuration.OData.BusinessEntityListQueryExtensionsWhereAppend append in queryExtensions.Where.Appends)
                {
                    propertyMapping = components.FindPropertyMapping(append.PropertyName);
                    if (propertyMapping == null)
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Property '{0}' can not be used in QueryExtensionsWhereAppends", append.PropertyName)));
                }
            }
            if (queryExtensions.OrderBy != null)
            {
                foreach (Silver.Configuration.OData.BusinessEntityListQueryExtensionsOrderByAppend append in queryExtensions.OrderBy.Appends)
                {
                    propertyMapping = components.FindPropertyMapping(append.PropertyName);
                    if (propertyMapping == null)
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Property '{0}' can not be used in QueryExtensionsOrderByAppends", append.PropertyName)));
                }
            }
            if (queryExtensions.Parameters != null)
            {
                foreach (Silver.Configuration.OData.BusinessEntityListQueryExtensionParameter parameter in queryExtensions.Parameters)
                {
                    propertyMapping = components.FindPropertyMapping(parameter.PropertyName);
                    if (propertyMapping == null)
                        errors.Add(new Error(string.Format("DataFetchStrategy.Evaluate: Property '{0}' can not be used in QueryExtensionsParameters", parameter.PropertyName)));
                }
            }
        }
        /// <summary>
        /// A mapping without a Source is never counted as a signature.
        /// </summary>
        private bool IsSignature(BusinessEntityPropertyMapping propertyMapping)
        {
            if (propertyMapping.Source != null)
                return propertyMapping.Source.IsSignature;
            else return false;
        }
        /// <summary>
        /// True when the mapping is a search field or has a non-empty search function, except when
        /// it is visible and its Source is a signature. For example, a visible mapping with
        /// SearchField true and Source.IsSignature true gives false, while the same mapping hidden
        /// from the UI gives true.
        /// </summary>
        private bool IsSearchProperty(BusinessEntityPropertyMapping propertyMapping)
        {
            bool result = false;
            if ((propertyMapping.Search.SearchField == true || propertyMapping.Search.SearchFieldFunction.Length > 0))
            {
                if (propertyMapping.HideFromUI == false)
                {
                    if (propertyMapping.Source != null)
                    {
                        result = (propertyMapping.Source.IsSignature == false);
                    }
                    else result = true;
                }
                else result = true;
            }
            return result;
        }
        /// <summary>
        /// True for order fields whose DataType is not exactly 'guid', unless the Source is a
        /// signature. A mapping without a Source counts. The comparison is case sensitive, so
        /// 'Guid' still counts as an order field.
        /// </summary>
        private bool IsOrderByProperty(BusinessEntityPropertyMapping propertyMapping)
        {
            bool result = false;
            if (propertyMapping.Order.OrderField == true && propertyMapping.DataType != "guid")
            {
                if (propertyMapping.Source != null)
                {
                    result = (propertyMapping.Source.IsSignature == false);
                }
                else result = true;
            }

            return result;
        }
        /// <summary>
        /// A mapping with no List settings is never a group-by property. Otherwise, either allowing
        /// or applying group-by counts.
        /// </summary>
        private bool IsGroupByProperty(BusinessEntityPropertyMapping propertyMapping)
        {
            bool result = false;
            if (propertyMapping.List != null)
            {
                result = propertyMapping.List.AllowGroupBy || propertyMapping.List.GroupBy;
            }
            return result;
        }
        /// <summary>
        /// These are the mappings EvaluateStrategy requires to resolve against properties already
        /// collected.
        /// </summary>
        private bool IsForeignKeyProperty(BusinessEntityPropertyMapping propertyMapping)
        {
            return propertyMapping.IsForeignKeySegment;
        }
        /// <summary>
        /// Returns the live components object, so callers see the lists EvaluateStrategy filled and
        /// can change them.
        /// </summary>
        public DataFetchStrategyComponents DataFetchStrategyComponents
        {
            get
            {
                return components;
            }
        }
        /// <summary>
        /// The live errors list filled by the last evaluation, including errors copied in from
        /// domain properties.
        /// </summary>
        public Errors Errors
        {
            get
            {
                return errors;
            }
        }
    }
    /// <summary>
    /// Holds the result of one evaluation: domain properties, base-entity mappings and property
    /// mappings in the order they were added, with lookups by identifier, base-entity name and
    /// property name. Each lookup returns the first match, so the order of addition decides between
    /// duplicates.
    /// </summary>
    public class DataFetchStrategyComponents
    {
        private List<SilverDomainPropertiesBase> domainProperties = new List<SilverDomainPropertiesBase>();
        private List<BaseEntityConfigurationMapping> baseEntityMappings = new List<BaseEntityConfigurationMapping>();
        private List<BusinessEntityPropertyMapping> propertyMappings = new List<BusinessEntityPropertyMapping>();
        public DataFetchStrategyComponents()
        {
        }
        public SilverDomainPropertiesBase FindDomainProperties(string identifier)
        {
            return domainProperties.Find(p => p.Identifier == identifier);
        }
        /// <summary>
        /// Matches on the Name of the mapped BaseEntity, not on the mapping's own Name.
        /// </summary>
        public BaseEntityConfigurationMapping FindBaseEntityMapping(string baseEntityName)
        {
            return baseEntityMappings.Find(p => p.BaseEntity.Name == baseEntityName);
        }
        /// <summary>
        /// Returns the first mapping with this property name whose Base.BaseEntityName equals
        /// baseEntityName, or null if there is none.
        /// </summary>
        public BusinessEntityPropertyMapping FindPropertyMapping(string baseEntityName, string propertyName)
        {
            List<BusinessEntityPropertyMapping> propertyMappings = this.propertyMappings.FindAll(p => p.PropertyName == propertyName);
            return propertyMappings.Find(p => p.Base.BaseEntityName == baseEntityName);
        }
        /// <summary>
        /// A dotted name is split into base entity and property, each trimmed; for example 'Order .
        /// Total' looks up Total in base entity Order. Only the first two segments are used, so
        /// 'A.B.C' looks for B in A. A plain name matches the first mapping with that name in any
        /// base entity.
        /// </summary>
        public BusinessEntityPropertyMapping FindPropertyMapping(string propertyName)
        {
            if (propertyName.Contains("."))
            {
                string[] names = propertyName.Split('.');
                return FindPropertyMapping(names[0].Trim(), names[1].Trim());
            }
            else
            {
                return propertyMappings.Find(p => p.PropertyName == propertyName);
            }
        }
        /// <summary>
        /// Exposed as live lists, which EvaluateStrategy clears and fills directly.
        /// </summary>
        public List<SilverDomainPropertiesBase> DomainProperties
        {
            get { return domainProperties; }
        }
        public List<BaseEntityConfigurationMapping> BaseEntityMappings
        {
            get { return baseEntityMappings; }
        }
        public List<BusinessEntityPropertyMapping> PropertyMappings
        {
            get { return propertyMappings; }
        }
        /// <summary>
        /// Returns the first mapping flagged BehaviourIsMain. EvaluateStrategy places the main
        /// mapping first in the list.
        /// </summary>
        public BaseEntityConfigurationMapping MainBaseEntityMapping
        {
            get { return BaseEntityMappings.Find(p => p.BehaviourIsMain); }
        }
        /// <summary>
        /// Returns the property mapping marked as primary key on the main base entity, matched by
        /// the main mapping's Name, or null if there is none.
        /// </summary>
        public BusinessEntityPropertyMapping PrimaryKeyPropertyMapping
        {
            get
            {
                string baseEntityName = MainBaseEntityMapping.Name;
                return propertyMappings.Find(p => p.Base.PrimaryKey == true && p.Base.BaseEntityName == baseEntityName);
            }
        }
    }
}
