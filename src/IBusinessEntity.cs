using System;
using System.Collections.Generic;
using System.Data;
using Silver.Basement;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Rules;
using Silver.Security;
using Silver.Security.Interfaces;
using System.Xml;


namespace Silver.BusinessEntities
{
  /// <summary>
  /// Instance of a silver business entity
  /// </summary>
  public interface IBusinessEntity
  {
    /// <summary>
    /// Properties of all base entities in this business entity.
    /// </summary>
    BusinessEntityProperties Properties { get; set; }
    
    /// <summary>
    /// Returns the silver errors- and permission messages
    /// </summary>
    Errors Errors { get; set; }

    /// <summary>
    /// Security messages kept apart from the general error list.
    /// </summary>
    Errors SecurityMessages { get; set; }

    /// <summary>
    /// This property holds the Configuration object which contains the
    /// metadata (as read from configuration) belonging to the runtime instance of the Business Entity
    /// </summary>
    BusinessEntityConfiguration Configuration { get; set; }

    /// <summary>
    /// (Read-Only) This property holds a flat list of all available system properties
    /// </summary>
    BusinessEntityProperties SystemProperties { get;}

    /// <summary>
    /// Holds a collection of BaseEntities
    /// </summary>
    BaseEntities BaseEntities {get; set;}

    /// <summary>
    /// When the fetch-method is called (which is happening in all situations: new instance, single record retrieved from datasource, etc), the instantiation-sequence is determined by the mode of invocation
    /// </summary>
    /// <seealso cref=" EditModes">
    EditModes EditMode { get; set; }

    /// <summary>
    /// BusinessEntityProperty representing the key field
    /// </summary>
    BusinessEntityProperty KeyProperty { get; set;}

    /// <summary>
    /// Properties that together make up a composite key.
    /// </summary>
    BusinessEntityProperties KeyPartProperties { get;}

    /// <summary>
    /// List of all constructed BusinessEntityProperties whose deploymenttype = 'UI'
    /// </summary>
    BusinessEntityProperties UiProperties { get;}

    /// <summary>
    /// List of all constructed BusinessEntityProperties whose deploymenttype = 'AddNewEntityLink'
    /// </summary>
    BusinessEntityProperties AddNewLinkProperties { get;}

    /// <summary>
    /// List of all constructed BusinessEntityProperties whose deploymenttype = 'CreateNewEntity'
    /// </summary>
    BusinessEntityProperties CreateNewProperties { get;}

    /// <summary>
    /// List of all constructed BusinessEntityProperties whose userinterfacetype = 'copyAction'
    /// </summary>
    BusinessEntityProperties CopyActionProperties { get; }

    /// <summary>
    /// List of all constructed BusinessEntityProperties whose editable
    /// </summary>
    BusinessEntityProperties InputProperties { get;}

    /// <summary>
    /// List of all constructed BusinessEntityProperties that are configured as 'searchable'. A subset of these properties are setup as 'range' and 'byvalue'
    /// </summary>
    BusinessEntityProperties SearchFields { get;}

    /// <summary>
    /// List of all constructed BusinessEntityProperties that are flagged as orderable
    /// </summary>
    BusinessEntityProperties OrderFields { get;}

    /// <summary>
    /// List of all constructed BusinessEntityProperties that are flagged as listable
    /// </summary>
    BusinessEntityProperties ListFields { get;}

    /// <summary>
    /// List of all constructed BusinessEntityProperties that are flagged as list searchable
    /// </summary>
    BusinessEntityProperties ListSearchFields { get; }

    /// <summary>
    /// List of all constructed BusinessEntityProperties that are part of the entity group-by expression
    /// </summary>
    BusinessEntityProperties GroupByFields { get;}

    /// <summary>
    /// List of all constructed BusinessEntityProperties that are part of a foreign key
    /// </summary>
    BusinessEntityProperties ForeignKeySegments { get;}

    /// <summary>
    /// Collection of all properties that construct the view-privilege
    /// </summary>
    BusinessEntityProperties SessionSecurityProperties { get;set;}

    /// <summary>
    /// A reference to the web-application cache controller
    /// </summary>
    SilverDataObjectCacheController DataObjectCacheController { get; set;}

    /// <summary>
    /// Call cache shared beyond this entity; the entity-level cache below is read-only.
    /// </summary>
    SilverBasementCallCache GlobalBasementCallCache { get; set; }

    /// <summary>
    /// Call cache scoped to this entity instance.
    /// </summary>
    SilverBasementCallCache EntityBasementCallCache { get;}

    /// <summary>
    /// Helper object for retrieving access token from SilverUserSession
    /// </summary>
    IUserAccessTokenProvider UserAccessTokenProvider { get; set;}

    /// <summary>
    /// Access to the current user session.
    /// </summary>
    ISilverUserSessionProxy UserSessionProxy { get; set;}

    /// <summary>
    /// Receives exceptions from web client calls.
    /// </summary>
    IWebClientExceptionHandler WebClientExceptionHandler
    {
      get;
      set;
    }

    /// <summary>
    /// Actions the current user is allowed to perform on this entity.
    /// </summary>
    PrivilegedActions PrivilegedActions
    { 
      get;
      set;
    }

    /// <summary>
    /// When true, lookups include all values.
    /// </summary>
    bool IncludeAllLookUpValues
    {
      get;
      set;
    }

    /// <summary>
    /// Identifier of this entity instance.
    /// </summary>
    String EntityIdentifier { get;}

    /// <summary>
    /// True when the current user may not access this entity.
    /// </summary>
    bool AccessDenied { get;}

    /// <summary>
    /// Returns an XmlDocument containing all settings for the current instance of this Business Entity
    /// </summary>
    XmlDocument SettingsDocument { get; set; }

    /// <summary>
    /// Runtime methods configured for this entity, run by ExecuteMethod.
    /// </summary>
    BusinessEntityRuntimeMethods Methods { get; set; }

    /// <summary>
    /// Runtime searches configured for this entity.
    /// </summary>
    BusinessEntityRuntimeSearches Searches { get; set; }

    /// <summary>
    /// Returns the configuration object for this Silver solution
    /// </summary>
    SilverSolutionConfiguration SolutionConfiguration { get; set; }

    /// <summary>
    /// Informational messages, separate from errors.
    /// </summary>
    Errors Notifications { get; set; }

    /// <summary>
    /// Errors raised by triggers.
    /// </summary>
    Errors TriggerErrors { get; set; }

    /// <summary>
    /// Notifications raised by triggers.
    /// </summary>
    Errors TriggerNotifications { get; set; }

    /// <summary>
    /// Text shown for this entity.
    /// </summary>
    String DisplayText { get; set; }

    /// <summary>
    /// Address to navigate to for this entity, built by ConstructNavigateUrls.
    /// </summary>
    String NavigationUrl { get; set; }

    /// <summary>
    /// Validates the configured methods before they can run.
    /// </summary>
    void PreValidateMethods();

    /// <summary>
    /// This method must be called before the Fetch-method, to setup any postback-related flags
    /// </summary>
    /// <seealso cref=" EditModes">
    /// <param name="editMode"></param>
    void PrepareFetch(EditModes editMode);
    /// <summary>
    /// After the prepare-method is called, this method can be used for instantiating silver objects during the fetch sequence
    /// </summary>
    /// <param name="ignoreSecurity">To ignore security settings and return any data for single entity fetches from button lists</param>
    void Fetch(String primaryKeyValue, SilverBusinessObjects businessObjects, BusinessEntityProperties parameters, bool ignoreSecurity, bool ignoreTriggers);


    /// <summary>
    /// Retrieve a basentity by specifying the baseentity name, domain (internal, odata, whatever) and a collection of silver businessobjects that represent all basementity instances for this businessentity
    /// </summary>
    ISilverBusinessObject GetBusinessObject(String baseEntityName, String domain, SilverBusinessObjects businessObjects);

    /// <summary>
    /// Applies settings to the entity; preserveSignatures and onUpdate control which settings are
    /// kept.
    /// </summary>
    void EnforceSettings(bool preserveSignatures, bool onUpdate);

    /// <summary>
    /// Read settings from instance level passed configuration settings and internal checks
    /// </summary>
    /// <param name="searchEntity">the baseentity that is to be used for query filtering (menustid, patientstid, etc)</param>
    /// <param name="overrulableSignatures">when true, only hashcodes that were registered as signature in the business entity configuration are overruled
    /// with the passed values in this method. Suitable for setting a predefined order by expression. 
    /// when false, all information is overruled</param>
    void EnforceSearchSettings(BaseEntity searchEntity, bool overrulableSignatures);

    /// <summary>
    /// Builds NavigationUrl values from current property values.
    /// </summary>
    void ConstructNavigateUrls();

    /// <summary>
    /// Runs the named runtime method and reports success.
    /// </summary>
    bool ExecuteMethod(String methodName);

    /// <summary>
    /// Change value of specified property. This property is usually called from the UI. The SetPropertyValue must fire the baseentityproperty's eventhandler
    /// </summary>
    /// <param name="baseEntityName">base entity name</param>
    /// <param name="baseEntityPropertyName">base entity property name</param>
    /// <param name="_value">new property value </param>
    void SetPropertyValue(String baseEntityName, String baseEntityPropertyName, Object _value);

    /// <summary>
    /// Returns a list of all properties, to be passed in the Fetch method
    /// </summary>
    HashSet<string> GetPromotedProperties(string baseEntityName);

    /// <summary>
    /// Populates the business entity with data from a datarow
    /// </summary>
    void HydrateFromDatarow(DataRow dr, SilverBusinessObjects businessObjects);

    /// <summary>
    /// Find silver businessentityproperty by specifying baseentity name and property name
    /// </summary>
    /// <param name="baseEntityName">A valid baseentity name</param>
    /// <param name="propertyName">A valid property name</param>
    BusinessEntityProperty FindBusinessEntityProperty(String baseEntityName, String propertyName);

    /// <summary>
    /// Find property by name without baseentity name. Useful if at least property name is unique per business entity
    /// </summary>
    /// <param name="propertyName">A valid property name</param>
    BusinessEntityProperty FindBusinessEntityProperty(String propertyName);

    /// <summary>
    /// Find property by baseentity- and property name 
    /// </summary>
    /// <param name="baseEntityName">A valid baseentity name</param>
    /// <param name="propertyName">A valid property name</param>
    BusinessEntityProperty Property(String baseEntityName, String propertyName);

    /// <summary>
    /// Find property by name without baseentity name. Useful if at least property name is unique per business entity
    /// </summary>
    /// <param name="propertyName">A valid property name</param>
    BusinessEntityProperty Property(String propertyName);

    /// <summary>
    /// CRUD permissions of the current user; the Reply variants cover the reply side of each
    /// action.
    /// </summary>
    bool UpdatePermission();
    bool CreatePermission();
    bool DeletePermission();
    bool RetrievePermission();
    bool CreateReplyPermission();
    bool RetrieveReplyPermission();
    bool DeleteReplyPermission();
    bool UpdateReplyPermission();

    /// <summary>
    /// Performa lookup table queries and store the result to the appropriate property
    /// </summary>
    void PrepareLookUps();

    /// <summary>
    /// Fills search fields with their configured defaults.
    /// </summary>
    void PrepareDefaultSearchValues();

    /// <summary>
    /// Sets values computed at runtime.
    /// </summary>
    void PrepareRuntimeValues();
  }
}
