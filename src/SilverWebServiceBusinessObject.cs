/*
 * Prepares a base entity's properties for creation on behalf of a business entity and reports
 * success through an accumulated error list. Create first selects the business entity's properties
 * mapped to the given base, then collects the base's properties that are not read-only, plus its
 * primary keys. Empty primary-key guids get a new value, which is also copied to the business
 * entity's key when the base is the main one. The error list is never cleared here, so once an
 * error is recorded every later Create on the same instance returns false.
 */
namespace Silver.BusinessEntities;

using Silver.Configuration;
using Silver.Core;
using Silver.WebServices;
using System;
using System.Collections.Generic;


    [Serializable]
    public class SilverWebServiceBusinessObject
    {
        protected BusinessObjectConfiguration configuration;

        /// <summary>
        /// The mapper is excluded from serialization and only created by the configuration
        /// constructor, so it is null after deserialization or after the parameterless constructor.
        /// </summary>
        [NonSerialized()]
        protected DataBinder mapper;
        protected Errors errors = new Errors();

        public SilverWebServiceBusinessObject()
        {
        }

        public SilverWebServiceBusinessObject(BusinessObjectConfiguration config)
        {
            mapper = new DataBinder();
            configuration = config;
        }

        /// <summary>
        /// Prepares the properties of a base entity for creating its record
        /// </summary>
        /// <param name="baseEntity"></param>
        /// <param name="businessEntity"></param>
        /// <returns>True when no errors occurred</returns>
        public bool Create(IBaseEntity baseEntity, IBusinessEntity businessEntity)
        {
            bool result = false;

            // A null base entity returns false without recording any error.
            if (baseEntity != null)
            {
                try
                {
                    // Matches by base entity name, so every business property whose mapping names
                    // this base's configuration is selected.
                    List<BusinessEntityProperty> properties = businessEntity.Properties.FindAll(delegate (BusinessEntityProperty p)
                           { return p.Mapping.Base.BaseEntityName == baseEntity.Configuration.Name; });

                    foreach (BusinessEntityProperty property in properties)
                    {
                        if (property.Mapping.Source != null)
                        {
                            if (property.Mapping.Source.OnAddNew)
                            {
                                if (property.Mapping.Source.Identifier.StartsWith("Basement:"))
                                {
                                }

                                if (property.Mapping.Source.Identifier.StartsWith("BasementCall:"))
                                {
                                }

                                if (property.Mapping.Source.Identifier.StartsWith("SilverSession."))
                                {
                                }

                                if (property.Mapping.Source.Identifier.StartsWith("Constant:"))
                                {
                                }
                            }
                        }
                    }

                    // Get the properties for the specified BaseEntity
                    BaseEntityProperties baseEntityProperties = new BaseEntityProperties();

                    foreach (BaseEntityProperty property in baseEntity.Properties)
                    {
                        // Don't try to save columns that are readonly
                        if (!property.Mapping.InputControl.ReadOnly || property.Mapping.PrimaryKey)
                        {
                            // Don't try to insert a null value as new Guid, must be a non-empty guid
                            if (property.Mapping.DataType.ToLower() == "guid")
                            {
                                // A guid primary key with an empty value gets a fresh Guid; an
                                // empty guid that is not a key stays empty but is still added.
                                if (property.ValueToString.Length == 0)
                                {
                                    if (property.Mapping.PrimaryKey)
                                    {
                                        property.Value = Guid.NewGuid();

                                        // If the base is the main base, also assign the value to the businessEntity
                                        if (baseEntity.BehaviourIsMain)
                                        {
                                            businessEntity.KeyProperty.Value = property.Value;
                                        }
                                    }
                                }
                            }

                            // Add the property to the collection of properties
                            baseEntityProperties.Add(property);
                        }
                    }


                    SilverWebServiceClient client = new SilverWebServiceClient();
                    // Success depends only on the error list, which may still hold errors from
                    // earlier calls on this instance.
                    result = errors.Count == 0;
                }
                catch (Exception ex)
                {
                    // Any exception is recorded with the base entity's name, e.g.
                    // "BaseEntity[Order].Create: ...", and leaves the result false.
                    errors.Add(new Error("BaseEntity[" + baseEntity.Configuration.Name + "].Create: " + ex.Message));
                }
            }

            if (errors.Count > 0) result = false;

            return result;
        }
    }
