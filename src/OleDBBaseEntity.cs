/*
 * A base entity for the OleDB domain. Assigning a configuration whose domain is OleDB also creates
 * the OleDB domain settings. Fetching by primary key is passed to the base class only for other
 * domains, and errors while fetching are added to the errors list instead of thrown.
 */
using Silver.Configuration;
using Silver.Core;
using System;

namespace Silver.BusinessEntities
{
    public class OleDBBaseEntity : BaseEntity
    {
        public OleDBBaseEntity()
            : base()
        {
        }

        public OleDBBaseEntity(BaseEntityConfigurationMapping baseEntityConfigMapping)
            : this()
        {
            Configuration = baseEntityConfigMapping;
        }

        /// <summary>
        /// The chained constructor sets Configuration first, so Fetch can read the domain; a null
        /// key skips fetching.
        /// </summary>
        public OleDBBaseEntity(string primaryKeyValue, BaseEntityConfigurationMapping baseEntityConfigMapping)
            : this(baseEntityConfigMapping)
        {
            if (primaryKeyValue != null) Fetch(primaryKeyValue);
        }

        #region public virtuals

        /// <summary>
        /// A null master adds an error instead of throwing; only masters of the ESERepository
        /// domain are examined.
        /// </summary>
        public override void Fetch(IBusinessEntity masterEntity)
        {
            if (masterEntity != null)
            {
                switch (masterEntity.Configuration.Domain)
                {
                    case "ESERepository":
                        foreach (BusinessEntityProperty foreignKeyProperty in masterEntity.ForeignKeySegments)
                        {
                            if (foreignKeyProperty.Base.Mapping.BaseEntityName == this.Configuration.Name)
                            {
                                string masterPropertyName = foreignKeyProperty.Mapping.SynchMasterPropertyName;
                                string dataColumnName = masterEntity.BaseEntities.Find(p => p.Configuration.BehaviourIsMain)
                                                                          .Properties.Find(o => o.Name == masterPropertyName)
                                                                          .Mapping.Domains.ESERepository.DataColumnName;

                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                errors.Add(new Error("BusinessEntity null-reference on Fetch"));
            }
        }

        /// <summary>
        /// Exceptions from reading the configuration or from the base Fetch are caught and added to
        /// errors, so callers must check errors after constructing with a key.
        /// </summary>
        public override void Fetch(object primaryKeyValue)
        {
            try
            {
                switch (Configuration.BaseEntity.Domain)
                {
                    /* ESERepository routed to base Fetch-method */
                    case "OleDB":
                        break;
                    default:
                        base.Fetch(primaryKeyValue);
                        break;
                }
            }
            catch (Exception exception)
            {
                errors.Add(new Error("OleDBBaseEntity.Fetch: " + exception.Message));
            }
        }

        #endregion
        /// <summary>
        /// Each assignment whose mapping names the OleDB domain replaces Domains.OleDB with a fresh
        /// BaseEntityDomainOleDB; for other domains Domains is left as the base setter leaves it.
        /// </summary>
        public override BaseEntityConfigurationMapping Configuration
        {
            get
            {
                return configuration;
            }
            set
            {
                base.Configuration = value;
                if (configuration.BaseEntity.Domain == "OleDB")
                {
                    Domains.OleDB = new BaseEntityDomainOleDB();
                }
            }
        }
    }
}
