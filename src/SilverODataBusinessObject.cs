/*
 * Reads and writes base entities through an OData service, providing create, retrieve, update,
 * delete and a uniqueness check. Each operation gets a user access token from the injected
 * provider and builds a resource URI or query from configuration. It sends the request through a
 * new ODataWebClientService and copies that client's errors into the shared errors collection.
 * Nothing here clears that collection, so every boolean result also counts failures from earlier
 * calls on the same instance. Retrieve can read through a cache controller and fill lookup values
 * afterwards. Configuration must be set before any call that reads it.
 */
#pragma warning disable CS1634, CS1572, CS1573, CS1591

using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using Silver.Core;
using Silver.BusinessEntities.OData;
using Silver.WebServices;
using Silver.Configuration;
using Silver.Security;
using Silver.Cache;
using Silver.Security.Interfaces;

namespace Silver.BusinessEntities
{    
    [Serializable]
    public class SilverODataBusinessObject : ISilverBusinessObject
    {
        /// <summary>
        /// Leaves mapper, configuration and collaborators unset; Update serializes through mapper,
        /// which only the other two constructors create.
        /// </summary>
        public SilverODataBusinessObject()
            : base()
        {
        }

        /// <summary>
        /// Assigning through the Configuration property also copies config.Name into name. Without
        /// a token provider, every operation records a missing-token error unless
        /// UserAccessTokenProvider is set later.
        /// </summary>
        public SilverODataBusinessObject(BusinessObjectConfiguration config)
            : base()
        {
            this.mapper = new DataBinder();
            this.Configuration = config;
        }

        /// <summary>
        /// The exception handler is handed to every ODataWebClientService this instance creates. A
        /// null cache controller turns off caching in Retrieve.
        /// </summary>
        public SilverODataBusinessObject(BusinessObjectConfiguration config, SilverDataObjectCacheController dataObjectCacheController, IUserAccessTokenProvider userAccessTokenProvider, IWebClientExceptionHandler webClientExceptionHandler)
            : base()
        {
            this.mapper = new DataBinder();
            this.Configuration = config;
            this.dataObjectCacheController = dataObjectCacheController;
            this.userAccessTokenProvider = userAccessTokenProvider;
            this.webClientExceptionHandler = webClientExceptionHandler;
        }

        private string name;

        /// <summary>
        /// Passed to each SilverLookUpDataObject that Retrieve creates for lookup values.
        /// </summary>
        private BusinessEntityProperties securityProperties;
        
        private IUserAccessTokenProvider userAccessTokenProvider;

        private IWebClientExceptionHandler webClientExceptionHandler;

        protected BusinessObjectConfiguration configuration;

        /// <summary>
        /// Excluded from serialization, so after deserialization it is null until reassigned.
        /// </summary>
        [NonSerialized]
        protected DataBinder mapper;

        /// <summary>
        /// Shared by all operations and never reset here, so errors accumulate across calls.
        /// </summary>
        protected Errors errors = new Errors();

        protected SilverDataObjectCacheController dataObjectCacheController = null;

        /// <summary>
        /// Only exposed through BaseURL; the URIs here come from configuration or from the entity's
        /// OData domain settings.
        /// </summary>
        private string baseURL = "";

        #region ISilverBusinessObject Members

        public bool Create(IBaseEntity baseEntity, IBusinessEntity businessEntity)
        {            
            if (baseEntity != null)
            {
                SilverUserAccessToken accessToken = this.GetUserAccessToken();

                if (accessToken != null)
                {
                    try
                    {
                        List<BusinessEntityProperty> baseEntityBusinessEntityProperties = businessEntity.Properties.FindAll(p => p.Mapping.Base.BaseEntityName == baseEntity.Configuration.Name);
                        foreach (BusinessEntityProperty businessEntityProperty in baseEntityBusinessEntityProperties)
                        {
                            if (businessEntityProperty.Mapping.Source != null)
                            {
                                if (businessEntityProperty.Mapping.Source.OnAddNew)
                                {
                                    if (businessEntityProperty.Mapping.Source.Identifier.StartsWith("Basement:")) { }
                                    if (businessEntityProperty.Mapping.Source.Identifier.StartsWith("BaseEntity:")) { }
                                    if (businessEntityProperty.Mapping.Source.Identifier.StartsWith("SilverSession.")) { }
                                    if (businessEntityProperty.Mapping.Source.Identifier.StartsWith("Constant:")) { }
                                }
                            }
                        }


                        BaseEntityProperties createEntityProperties = new BaseEntityProperties();

                        var jsonDictionary = new Dictionary<string, object>();
                        foreach (BaseEntityProperty bep in baseEntity.Properties)
                        {
                            // Writable properties go in, and so does the primary key even when
                            // read-only, so a key generated below reaches the service.
                            if ((!bep.Mapping.InputControl.ReadOnly) || (bep.Mapping.PrimaryKey))
                            {
                                // An empty Guid key is generated here, so the new key goes into the JSON.
                                if (bep.Mapping.DataType.ToLower() == "guid")
                                {
                                    // A new Guid is made only for a primary key whose current text
                                    // is empty; a key that already has a value is sent unchanged.
                                    if (bep.ValueToString.Length == 0 && bep.Mapping.PrimaryKey)
                                    {
                                        bep.Value = Guid.NewGuid();
                                        // For the main base entity the new key is copied to the
                                        // business entity's key property, so the caller can see
                                        // which record was created.
                                        if (baseEntity.BehaviourIsMain)
                                        {
                                            businessEntity.KeyProperty.Value = bep.Value;
                                        }
                                    }
                                }
                                if (bep.Value != null) // Skip to default of the bet
                                {
                                    // The data type must be exactly lowercase "boolean" here,
                                    // while the guid test lowercases first. Text "1" becomes true;
                                    // any other text, such as "0", becomes false.
                                    if (bep.Mapping.DataType == "boolean")
                                    {
                                        jsonDictionary.Add(bep.Name, (bep.ValueToString == "1" ? true : false));        // OData can't handle 1 and/or 0
                                    }
                                    else {
                                        // Dictionary.Add throws on a repeated property name; the
                                        // catch below turns that into a Create error.
                                        jsonDictionary.Add(bep.Name, bep.Value);
                                    }                                                
                                }
                                createEntityProperties.Add(bep);
                            }
                        }
                        
                        // Produces one flat JSON object whose keys are the property names, e.g.
                        // {"Name":"X","Active":true}.
                        string json = JsonConvert.SerializeObject(jsonDictionary);
                        ODataWebClientService odataClient = new ODataWebClientService(accessToken, webClientExceptionHandler);
                        // Uses the entity's own OData root and resource path, not this object's
                        // configuration, and applies no beta-mode rewriting.
                        Uri uri = this.ResourceUri(baseEntity);
                        odataClient.Create(uri, json);
                        foreach (Error error in odataClient.Errors)
                            errors.Add(error);
                    }
                    catch (Exception e)
                    {
                        // Any exception while building or sending the request is recorded with the
                        // entity's configuration name instead of being thrown.
                        errors.Add(new Error("BaseEntity[" + baseEntity.Configuration.Name + "].Create: " + e.Message));
                    }
                }
                else
                {
                    errors.Add(new Error("SilverODataBusinessObject.Create(): Can not determine access token"));
                }
            }
            else
            {
                errors.Add(new Error("SilverODataBusinessObject.Create(): Missing baseEntity"));
            }
            // True only if the collection is empty, which includes errors left by earlier calls.
            return (errors.Count == 0);
        }

        /// <summary>
        /// Applies the same beta-mode root rewriting as Retrieve and Validate before creating the
        /// builder.
        /// </summary>
        private SilverODataRetrieveBuilder GetRetrieveBuilder(BaseEntity searchEntity, BusinessEntity businessEntity, BaseEntityProperties parameters)
        {
            string serviceRootURL = this.Configuration.Domains.OData.ServiceRootURL;
            if (searchEntity.Configuration.BaseEntity.Domains.OData.BetaMode)
            {
                if (!serviceRootURL.Contains("Beta/"))
                    serviceRootURL = serviceRootURL.Replace("v1/", "v1/Beta/");
            }
            return new SilverODataRetrieveBuilder(serviceRootURL, this.Configuration.Domains.OData.ResourcePath);
        }

        public IBaseEntity Retrieve(IBaseEntity searchEntity, IBusinessEntity businessEntity, BaseEntityProperties parameters, bool includeLookUpValues)
        {
            // Works on the promoted subset of the search entity's properties, or on all of them
            // when every property is promoted.
            List<BaseEntityProperty> baseEntityProperties = this.GetBaseEntityProperties(searchEntity, businessEntity);

            // A primary-key property must be among the selected properties, because the next check
            // reads its value without a null test.
            BaseEntityProperty primaryKeyProperty = baseEntityProperties.Find(p => p.Mapping.PrimaryKey);

            // NO PRIMARY KEY / CHECK OTHER PROPERTIES
            bool noPrimaryKey = false;
            // noPrimaryKey is true only when the key and every selected property are blank after
            // trimming. One non-blank property, such as a name, is enough to go on to the service
            // request with the key value as it stands.
            if (primaryKeyProperty.ValueToString.Trim().Length == 0)
            {
                noPrimaryKey = true;
                foreach(BaseEntityProperty baseEntityProperty in baseEntityProperties)
                {
                    if (baseEntityProperty.ValueToString.Trim().Length > 0)
                    {
                        noPrimaryKey = false;
                        break;
                    }
                }
            }
            // END NO PRIMARY KEY TEST

            if (!noPrimaryKey)
            {
                string serviceRootURL = this.Configuration.Domains.OData.ServiceRootURL;
                // In beta mode a root ending in "v1/" becomes "v1/Beta/". A root that already
                // contains "Beta/" is left alone, so the segment is never doubled.
                if (searchEntity.Configuration.BaseEntity.Domains.OData.BetaMode)
                {
                    if (!serviceRootURL.Contains("Beta/"))
                        serviceRootURL = serviceRootURL.Replace("v1/", "v1/Beta/");
                }

                SilverODataRetrieveBuilder retrieveRequest = new SilverODataRetrieveBuilder(serviceRootURL, this.Configuration.Domains.OData.ResourcePath);
                // Configures the builder for this entity and key; the Request() overload below
                // then returns the finished URI, and BaseRequest serves as the cache key.
                retrieveRequest.Request(searchEntity, businessEntity, primaryKeyProperty.Value);

                SilverUserAccessToken accessToken = this.GetUserAccessToken();

                if (accessToken != null)
                {    
                    Uri uri = retrieveRequest.Request();
                    List<Dictionary<string, object>> odataReturnList = null;
                    ODataWebClientService oDataClient = new ODataWebClientService(accessToken, webClientExceptionHandler);
                    SilverDataObjectCache objectCache = null;
                    SilverDataObjectCacheItem objectCacheItem = null;
                    if (this.dataObjectCacheController != null)
                    {
                        // The cache is picked by the entity's domain identifier. Items are keyed
                        // by the base request text plus the key value, so repeated reads of the
                        // same resource and key skip the network.
                        objectCache = this.dataObjectCacheController.GetCache(searchEntity.Configuration.BaseEntity.DomainIdentifier);
                        if (objectCache != null)
                        {
                            objectCacheItem = objectCache.GetItem(retrieveRequest.BaseRequest.ToString(), primaryKeyProperty.ValueToString);
                        }
                    }
                    if (objectCacheItem != null)
                    {
                        // The cast relies on cached data being the list stored by the Add call
                        // below.
                        odataReturnList = (List<Dictionary<string, object>>)objectCacheItem.Data;
                    }
                    else
                    {
                        // Only the result of a network read that succeeded is cached, including an
                        // empty list, so a "not found" result is also served from cache later.
                        odataReturnList = oDataClient.ReadJson(uri);
                        if (objectCache != null && odataReturnList != null)
                        {
                            objectCache.Add(new SilverDataObjectCacheItem(retrieveRequest.BaseRequest.ToString(), primaryKeyProperty.ValueToString, odataReturnList));
                        }
                    }
                    // A null list means the read failed, and the client's errors are copied
                    // instead of binding anything.
                    if (odataReturnList != null)
                    {
                        // Only exactly one row is bound into the selected properties. Zero rows
                        // records "Record not found" and two or more record "could not be uniquely
                        // identified", both with the key value.
                        if (odataReturnList.Count == 1)
                        {
                            DataBinder binder = new DataBinder();
                            binder.JsonDictionaryToBaseEntity(odataReturnList[0], baseEntityProperties, searchEntity.Domain);
                            // In this branch lookups are resolved only for OData-domain lookups,
                            // label first and then input. When a property has both, the input
                            // lookup's values overwrite the label's.
                            if (includeLookUpValues)
                            {
                                // The lookup object shares this object's security properties,
                                // cache controller and token provider.
                                SilverLookUpDataObject lookUpDataObject = new SilverLookUpDataObject(this.securityProperties, this.dataObjectCacheController, this.userAccessTokenProvider, null);
                                foreach (BaseEntityProperty bep in baseEntityProperties)
                                {
                                    BaseEntityPropertyMappingLabel labelControl = bep.Mapping.LabelControl;
                                    if (labelControl != null)
                                    {
                                        if (labelControl.LookUp != null)
                                        {
                                            if (labelControl.LookUp.Domain == "OData")
                                            {
                                                bep.LabelLookUp.FieldValue = bep.ValueToString;
                                                bep.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(bep.LabelLookUp);
                                                bep.LookUpCodeValue = bep.LabelLookUp.CodeValueToString;
                                            }
                                        }
                                    }
                                    BaseEntityPropertyMappingInput inputControl = bep.Mapping.InputControl;
                                    if (inputControl != null)
                                    {
                                        if (inputControl.LookUp != null)
                                        {
                                            if (inputControl.LookUp.Domain == "OData")
                                            {
                                                bep.InputLookUp.FieldValue = bep.ValueToString;
                                                bep.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(bep.InputLookUp);
                                                bep.LookUpCodeValue = bep.InputLookUp.CodeValueToString;
                                            }
                                        }
                                    }
                                }
                                // Lookup failures are downgraded to warnings here, while the
                                // no-key branch further down adds them unchanged.
                                foreach (Error error in lookUpDataObject.Errors)
                                {
                                    errors.Add(new Warning(error.Message));
                                }
                            }                            
                        }
                        else
                        {
                            if (odataReturnList.Count == 0)
                            {
                                errors.Add(new Error("Record not found [" + searchEntity.Configuration.Name + " pk:" + baseEntityProperties.Find(p => p.Mapping.PrimaryKey).ValueToString + "]"));
                            }
                            else
                            {
                                errors.Add(new Error("Record could not be uniquely identified [" + searchEntity.Configuration.Name + " pk:" + baseEntityProperties.Find(p => p.Mapping.PrimaryKey).ValueToString + "]"));
                            }
                        }
                    }
                    else
                    {
                        foreach (Error error in oDataClient.Errors)
                            errors.Add(error);
                    }
                }
                else
                {
                    // A missing token is a FatalError in Retrieve, while Create, Update and Delete
                    // record a plain Error.
                    errors.Add(new FatalError("SilverODataBusinessObject.Retrieve: Can not determine Access Token"));
                }
            }
            else
            {
                // CONVERT ALIASSED PROPERTIES
                if (searchEntity.Domain == "OData")
                {
                    foreach (BaseEntityPropertyMapping propertyMapping in searchEntity.Configuration.BaseEntity.PropertyMappings)
                    {
                        if (propertyMapping.Domains.OData.PropertyName.Length > 0)
                        {
                            BaseEntityProperty baseEntityProperty = searchEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == propertyMapping.BaseEntityPropertyName);
                            baseEntityProperty.Name = propertyMapping.BaseEntityPropertyName;
                        }
                    }
                }

                // LOOKUPS
                if (includeLookUpValues)
                {
                    SilverLookUpDataObject lookUpDataObject = new SilverLookUpDataObject(this.securityProperties, this.dataObjectCacheController, this.userAccessTokenProvider, null);
                    foreach (BaseEntityProperty bep in searchEntity.Properties)
                    {
                        BaseEntityPropertyMappingInput inputControl = bep.Mapping.InputControl;
                        if (inputControl != null)
                        {
                            if (inputControl.LookUp != null)
                            {
                                bep.InputLookUp.FieldValue = bep.ValueToString;
                                bep.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(bep.InputLookUp);
                                bep.LookUpCodeValue = bep.InputLookUp.CodeValueToString;
                            }
                        }
                        BaseEntityPropertyMappingLabel labelControl = bep.Mapping.LabelControl;
                        if (labelControl != null)
                        {
                            if (labelControl.LookUp != null)
                            {
                                bep.LabelLookUp.FieldValue = bep.ValueToString;
                                bep.LookUpValue = lookUpDataObject.SingleValueLookUpRetrieve(bep.LabelLookUp);
                                bep.LookUpCodeValue = bep.LabelLookUp.CodeValueToString;
                            }
                        }
                    }
                    foreach(Error error in lookUpDataObject.Errors)
                        errors.Add(error);
                }
            }            

            // Returns the same instance it was given, filled in place; callers need Errors to tell
            // success from failure.
            return searchEntity;
        }

        public IBaseEntity Retrieve(IBusinessEntity masterEntity)
        {
            // Uses the base entity flagged as main, with no parameters and with lookup values
            // included.
            return this.Retrieve(masterEntity.BaseEntities.Find(p => p.BehaviourIsMain), null, null, true);
        }

        /// <summary>
        /// A null entity adds no error, so the result then depends only on errors from earlier
        /// calls.
        /// </summary>
        public bool Delete(IBaseEntity baseEntity)
        {
            if (baseEntity != null)
            {
                try
                {
                    SilverUserAccessToken accessToken = this.GetUserAccessToken();
                    if (accessToken != null)
                    {
                        ODataWebClientService odataClient = new ODataWebClientService(accessToken, webClientExceptionHandler);
                        // The URI addresses one record through the first property marked as
                        // primary key.
                        Uri uri = this.ResourceUri(baseEntity, baseEntity.Properties.Find(bep => bep.Mapping.PrimaryKey));
                        odataClient.Delete(uri);
                        foreach (Error error in odataClient.Errors)
                            errors.Add(error);
                    }
                    else
                    {
                        errors.Add(new Error("SilverODataBusinessObject.Delete: Can not determine Access Token."));
                    }
                }
                catch (Exception e)
                {
                    errors.Add(new Error("SilverODataBusinessObject[" + baseEntity.Configuration.Name + "].Delete: " + e.Message));
                }
            }
            return (errors.Count == 0);
         }

        public int Count(IBaseEntity searchEntity)
        {
            return 0;
        }

        /// <summary>
        /// Works in two phases. First, OnUpdate source mappings for properties of this base entity
        /// are evaluated and their values written into entity properties. Then the writable non-key
        /// properties are serialized and sent to the URI of the record's key.
        /// </summary>
        public bool Update(IBaseEntity baseEntity, IBusinessEntity businessEntity, bool allowSignatureAlteration)
        {
            if (baseEntity != null)
            {
                SilverUserAccessToken accessToken = this.GetUserAccessToken();

                if (accessToken != null)
                {
                    try
                    {
                        ValueEvaluatorContext context = new ValueEvaluatorContext(businessEntity);

                       List<BusinessEntityProperty> baseEntityBusinessEntityProperties = businessEntity.Properties.FindAll(p => p.Mapping.Base.BaseEntityName == baseEntity.Configuration.Name);
                        foreach (BusinessEntityProperty businessEntityProperty in baseEntityBusinessEntityProperties)
                        {
                            if (businessEntityProperty.Mapping.Source != null)
                            {
                                if (businessEntityProperty.Mapping.Source.OnUpdate)
                                {
                                    ValueEvaluator ev = new ValueEvaluator(context, "SilverODataBusinessObject.Update: ");

                                    // Because of the short-circuit, the IdentifierBasementCall
                                    // form is evaluated only when the plain Identifier did not
                                    // match as a basement call.
                                    if (ev.EvaluateBasementCall(businessEntityProperty.Mapping.Source.Identifier, businessEntityProperty.Mapping.Source.BasementDomain, businessEntityProperty.Mapping.Source.BasementIdentifier)
                                        || ev.EvaluateBasementCall(businessEntityProperty.Mapping.Source.IdentifierBasementCall, businessEntityProperty.Mapping.Source.BasementDomain, businessEntityProperty.Mapping.Source.BasementIdentifier))
                                    {
                                        if (ev.Errors.Count == 0)
                                        {
                                            // Signature values go only to the base entity property
                                            // with the same name. Other values go to the business
                                            // entity property and also to its Base, which is a
                                            // separate object.
                                            if (businessEntityProperty.Mapping.Source.IsSignature)
                                            {
                                                baseEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == businessEntityProperty.Mapping.Base.BaseEntityPropertyName).Value = ev.Value;
                                            }
                                            else
                                            {
                                                businessEntityProperty.Value = ev.Value;
                                                businessEntityProperty.Base.Value = ev.Value;   // Because BaseEntityProperty != this entity
                                            }
                                        }
                                        else
                                        {
                                            errors.AddRange(ev.Errors);
                                        }
                                    }
                                    if (ev.EvaluateSecurityProperty(businessEntityProperty.Mapping.Source.Identifier))
                                    {
                                        if (ev.Errors.Count == 0)
                                        {
                                            baseEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == businessEntityProperty.Mapping.Base.BaseEntityPropertyName).Value = ev.Value;
                                        }
                                        else
                                        {
                                            errors.AddRange(ev.Errors);
                                        }
                                    }
                                    if (ev.EvaluateConstant(businessEntityProperty.Mapping.Source.Identifier))
                                    {
                                        if (ev.Errors.Count == 0)
                                        {
                                            // Constants are applied only when signature alteration
                                            // is not allowed; with allowSignatureAlteration true,
                                            // a constant source leaves the value as it was.
                                            if (!allowSignatureAlteration)
                                            {
                                                baseEntity.Properties.Find(p => p.Mapping.BaseEntityPropertyName == businessEntityProperty.Mapping.Base.BaseEntityPropertyName).Value = ev.Value;
                                            }
                                        }
                                        else
                                        {
                                            errors.AddRange(ev.Errors);
                                        }
                                    }
                                }
                            }
                        }
                        
                        BaseEntityProperty primaryKeyProperty = null;
                        BaseEntityProperties updateEntityProperties = new BaseEntityProperties();
                        // Uses the same promoted-property selection as Retrieve, so only promoted
                        // properties can be written.
                        List<BaseEntityProperty> baseEntityProperties = this.GetBaseEntityProperties(baseEntity, businessEntity);
                        foreach (BaseEntityProperty bep in baseEntityProperties)
                        {
                            if (!bep.Mapping.PrimaryKey)
                            {
                                if (!bep.Mapping.InputControl.ReadOnly)
                                {
                                    // Read-only properties are left out of the body, so the
                                    // service keeps their stored values.
                                    updateEntityProperties.Add(bep);
                                }
                            }
                            else
                            {
                                if (businessEntity != null)
                                {
                                    primaryKeyProperty = bep;
                                    // The key value comes from the business entity's base entity
                                    // with the same configuration name, overriding whatever the
                                    // passed entity held.
                                    primaryKeyProperty.Value = businessEntity.BaseEntities.Find(b => b.Configuration.Name == bep.Mapping.BaseEntityName).Properties.Find(p => p.Mapping.BaseEntityPropertyName == bep.Mapping.BaseEntityPropertyName).Value;
                                }
                                else
                                {
                                    errors.Add(new Error("BusinessEntity null-reference method Update [" + baseEntity.Configuration.Name + "]"));
                                }
                            }
                        }
                        
                        
                        // The body holds only non-key, writable properties; the key travels in the
                        // URI.
                        string json = mapper.BaseEntityToJson(updateEntityProperties);
                        ODataWebClientService odataClient = new ODataWebClientService(accessToken, webClientExceptionHandler);
                        // If no key property was selected, primaryKeyProperty is still null here,
                        // ResourceUri fails and the catch records the exception message.
                        Uri uri = this.ResourceUri(baseEntity, primaryKeyProperty);
                        odataClient.Update(uri, json);
                        foreach (Error error in odataClient.Errors)
                            errors.Add(error);
                    }
                    catch (Exception e)
                    {
                        errors.Add(new Error("SilverODataBusinessObject[" + baseEntity.Configuration.Name + "].Update: " + e.Message));
                    }
                }
                else
                {
                    errors.Add(new Error("SilverODataBusinessObject.Update: Can not determine Access Token"));
                }
            }
            else
            {
                errors.Add(new Error("SilverODataBusinessObject.Update: BaseEntity is null"));
            }

            // As in Create, errors from earlier calls also make this false.
            return (this.errors.Count == 0);
        }

        /// <summary>
        /// Answers whether no stored record matches all validation values. It sends a count query
        /// and is valid only when the count is 0. When every validation value is empty text, no
        /// query is made and the result is true.
        /// </summary>
        public bool Validate(IBaseEntity baseEntity, BaseEntityProperties validationProperties, string crudMethod)
        {
            bool isValid = true;

            BaseEntityProperty primaryKeyProperty = baseEntity.Properties.Find(p => p.Mapping.PrimaryKey);

            // Any single property with non-empty text is enough to trigger the query.
            if (validationProperties.Find(p => p.ValueToString.Length > 0) != null)
            {
                string serviceRootURL = this.Configuration.Domains.OData.ServiceRootURL;
                if (baseEntity.Configuration.BaseEntity.Domains.OData.BetaMode)
                {
                    if (!serviceRootURL.Contains("Beta/"))
                        serviceRootURL = serviceRootURL.Replace("v1/", "v1/Beta/");
                }
                
                var search = new SilverODataRequestBuilder(serviceRootURL, this.Configuration.Domains.OData.ResourcePath);
                search.Count = true;

                // BUILD WHERE-CLAUSSE
                foreach (BaseEntityProperty validationProperty in validationProperties)
                {
                    if (validationProperty.Value != null) // Value == null -> missing required validation value
                    {
                        search.AppendFilter(validationProperty.Mapping.Domains.OData.PropertyName, validationProperty.Mapping.DataType, validationProperty.Value, "EQ");
                    }
                    else
                    {
                        // A null value becomes an IsNull filter, so uniqueness is also checked for
                        // records where that field is empty.
                        search.AppendFilter(validationProperty.Mapping.Domains.OData.PropertyName, validationProperty.Mapping.DataType, validationProperty.Value, "IsNull");
                    }
                }
                // Compare
                if (crudMethod.ToLower() == "update")
                {
                    // On update the record being edited is excluded with a "NE" filter on its key,
                    // unless the key is itself a validation property. Example: validating Code =
                    // "X1" for key 7 asks for records with Code equal to "X1" and key not equal to
                    // 7; a count of 0 means valid.
                    if (validationProperties.Find(p => p.Mapping.PrimaryKey) == null)
                    {
                	    search.AppendFilter(primaryKeyProperty.Mapping.Domains.OData.PropertyName, primaryKeyProperty.Mapping.DataType, primaryKeyProperty.Value, "NE");
                    }
                }

                SilverUserAccessToken accessToken = this.GetUserAccessToken();
                if (accessToken != null)
                {
                    Uri uri = search.Request();
                    try
                    {
                        ODataWebClientService odataClient = new ODataWebClientService(accessToken, webClientExceptionHandler);
                        // The count is requested as plain text rather than JSON.
                        odataClient.ContentType = "text/plain";
                        isValid = (odataClient.ReadCount(uri) == 0);
                    }
                    catch (Exception e)
                    {
                        // The URI is added to the message to show the query that failed. isValid
                        // stays true here, so callers must also check Errors.
                        errors.Add(new Error("SilverODataBusinessObject.Validate: [" + baseEntity.Configuration.Name + "] " + e.Message + " - " + uri.ToString()));
                    }
                }
                else
                {
                    // A missing token leaves isValid true and records a FatalError.
                    errors.Add(new FatalError("SilverODataBusinessObject.Validate: Can not determine Access Token"));
                }
            }





            return isValid;
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Setting Name directly is overwritten the next time Configuration is assigned.
                name = value;
            }
        }

        public Errors Errors
        {
            get { return this.errors; }
        }

        public string ConfigurationServiceAddress
        {
            get
            {
                // Always reports an empty address, and assignments are ignored.
                return "";
            }
            set
            {
            }
        }

        public BusinessObjectConfiguration Configuration
        {
            get
            {
                return configuration;
            }
            set
            {
                configuration = value;
                // The setter reads configuration.Name at once, so assigning null throws.
                name = configuration.Name;
            }
        }

        public BusinessEntityProperties SecurityProperties
        {
            get
            {
                return this.securityProperties;
            }
            set
            {
                this.securityProperties = value;
            }
        }

        public IUserAccessTokenProvider UserAccessTokenProvider
        {
            get
            {
                return this.userAccessTokenProvider;
            }
            set
            {
                this.userAccessTokenProvider = value;
            }
        }

        public string BaseURL
        {
            get
            {
                return this.baseURL;
            }
            set
            {
                this.baseURL = value;
            }
        }

        #endregion

        /// <summary>
        /// Returns null when no provider is set; callers turn that into a missing-token error. The
        /// token is requested for the configured domain and its OData identifier.
        /// </summary>
        private SilverUserAccessToken GetUserAccessToken()
        {
            if (this.userAccessTokenProvider != null)
                return this.userAccessTokenProvider.GetUserAccessToken(this.configuration.Domain, this.configuration.Domains.OData.Identifier);
            else
                return null;
        }
        
        private Uri ResourceUri(IBaseEntity baseEntity)
        {
            SilverODataRequestBuilder requestBuilder = new SilverODataRequestBuilder(baseEntity.Domains.OData.ServiceRootURL, baseEntity.Domains.OData.ResourcePath);
            return requestBuilder.Request();
        }

        private Uri ResourceUri(IBaseEntity baseEntity, BaseEntityProperty primaryKeyProperty)
        {
            SilverODataRequestBuilder requestBuilder = new SilverODataRequestBuilder(baseEntity.Domains.OData.ServiceRootURL, baseEntity.Domains.OData.ResourcePath);
            // The key's data type is passed along so the builder can format the key value for the
            // URI.
            requestBuilder.PrimaryKey(primaryKeyProperty.Value, primaryKeyProperty.Mapping.DataType);
            return requestBuilder.Request();
        }

        /// <summary>
        /// When every property is promoted the entity's own list is returned as is; otherwise a
        /// filtered list of the same objects is returned. Either way, changes to the returned
        /// properties change the entity. Example: 5 properties with 3 promoted names gives those 3.
        /// </summary>
        private List<BaseEntityProperty> GetBaseEntityProperties(IBaseEntity baseEntity, IBusinessEntity businessEntity)
        {
            HashSet<string> promotedProperties = businessEntity.GetPromotedProperties(baseEntity.Configuration.Name);
            List<BaseEntityProperty> baseEntityProperties;
            if (baseEntity.Properties.Count == promotedProperties.Count)
            {
                baseEntityProperties = baseEntity.Properties;
            }
            else
            {                
                baseEntityProperties = baseEntity.Properties.FindAll(p => promotedProperties.Contains(p.Mapping.BaseEntityPropertyName));
            } 
            return baseEntityProperties;
        }
    }
}
