/*
 * Holds everything a ValueEvaluator draws on: the settings document, solution name, default
 * basement domain and identifier, session security properties, access token provider, persistent
 * basement call cache, data object cache controller and optional business entity. The constructors
 * fill these from a session proxy, from explicitly passed parts, or from a business entity. After
 * construction the values can only be read. Fields a constructor does not set keep their initial
 * values: empty strings, null references, or freshly created caches.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using Silver.Cache;
using Silver.Configuration;
using Silver.Basement;
using Silver.Security;
using Silver.Security.Configuration.Managers;
using Silver.Security.Configuration;
using Silver.Security.Interfaces;
using Silver.Core;

namespace Silver.BusinessEntities
{
   public class ValueEvaluatorContext
   {
      private XmlDocument applicationDocument = null;
      private String solutionName = "";
      private String domain = "";
      private String identifier = "";
      private BusinessEntityProperties securityProperties = null;
      private IPersistentBasementCallCache persistentBasementCallCache = null;
      private IUserAccessTokenProvider userAccessTokenProvider = null;
      private ISilverUserSessionProxy userSessionProxy = null;
      private IBusinessEntity businessEntity = null;
      /// <summary>
      /// Every constructor starts with its own empty basement call cache, so cached results are not
      /// shared between contexts.
      /// </summary>
      private SilverBasementCallCache basementCallCache = new SilverBasementCallCache();
      /// <summary>
      /// Replaced only by constructors that receive a controller or find one on the business
      /// entity.
      /// </summary>
      private SilverDataObjectCacheController dataObjectCacheController = new SilverDataObjectCacheController();
      private readonly List<System.Security.Claims.Claim> userClaims;

      /// <summary>
      /// Leaves the document, security properties and providers null and the strings empty, so
      /// evaluations that need them record errors.
      /// </summary>
      public ValueEvaluatorContext()
      {

      }

      /// <summary>
      /// The session proxy fills three roles here: it supplies the security properties, acts as the
      /// access token provider and serves as the persistent basement call cache.
      /// </summary>
      public ValueEvaluatorContext(XmlDocument applicationDocument, String solutionName, ISilverUserSessionProxy userSessionProxy)
      {
         this.applicationDocument = applicationDocument;
         this.solutionName = solutionName ?? "";
         securityProperties = userSessionProxy.SecurityProperties;
         businessEntity = null;
         basementCallCache = new SilverBasementCallCache();
         userAccessTokenProvider = userSessionProxy;
         userClaims = userClaims;
         persistentBasementCallCache = userSessionProxy;
         this.userSessionProxy = userSessionProxy;
      }

      /// <summary>
      /// Runs the proxy constructor first, then replaces the default data object cache controller.
      /// </summary>
      public ValueEvaluatorContext(XmlDocument applicationDocument, String solutionName, ISilverUserSessionProxy userSessionProxy, SilverDataObjectCacheController dataObjectCacheController) : this(applicationDocument, solutionName, userSessionProxy)
      {
         this.dataObjectCacheController = dataObjectCacheController;
      }

      /// <summary>
      /// Runs the proxy constructor first, then sets the default basement domain and identifier.
      /// </summary>
      public ValueEvaluatorContext(XmlDocument applicationDocument, String solutionName, String domain, String identifier, ISilverUserSessionProxy userSessionProxy) : this(applicationDocument, solutionName, userSessionProxy)
      {
         this.domain = domain;
         this.identifier = identifier;
      }

      /// <summary>
      /// No session proxy is given, so PersistentBasementCallCache and UserSessionProxy stay null
      /// and ValueEvaluator skips persistent caching.
      /// </summary>
      public ValueEvaluatorContext(XmlDocument applicationDocument, String solutionName, String domain, String identifier, BusinessEntityProperties securityProperties, IUserAccessTokenProvider userAccessTokenProvider, SilverDataObjectCacheController dataObjectCacheController)
      {
         this.applicationDocument = applicationDocument;
         if (solutionName != null)
            this.solutionName = solutionName;
         else
            this.solutionName = "";
         this.domain = domain;
         this.identifier = identifier;
         this.securityProperties = securityProperties;
         businessEntity = null;
         basementCallCache = new SilverBasementCallCache();
         this.userAccessTokenProvider = userAccessTokenProvider;
         this.dataObjectCacheController = dataObjectCacheController;
      }

      /// <summary>
      /// Sets up the same state as chaining the domain and cache controller constructors, in a
      /// single constructor.
      /// </summary>
      public ValueEvaluatorContext(XmlDocument applicationDocument, String solutionName, String domain, String identifier, ISilverUserSessionProxy userSessionProxy, SilverDataObjectCacheController dataObjectCacheController)
      {
         this.applicationDocument = applicationDocument;
         this.solutionName = solutionName ?? "";
         this.domain = domain;
         this.identifier = identifier;
         securityProperties = userSessionProxy.SecurityProperties;
         businessEntity = null;
         basementCallCache = new SilverBasementCallCache();
         userAccessTokenProvider = userSessionProxy;
         persistentBasementCallCache = userSessionProxy;
         this.userSessionProxy = userSessionProxy;
         this.dataObjectCacheController = dataObjectCacheController;
      }

      public ValueEvaluatorContext(IBusinessEntity businessEntity)
      {
         // Domain and identifier come from the base entity flagged BehaviourIsMain.
         IBaseEntity mainEntity = businessEntity.BaseEntities.Find(p => p.BehaviourIsMain);
         applicationDocument = businessEntity.SettingsDocument;
         domain = mainEntity.Configuration.BaseEntity.Domain;
         identifier = mainEntity.Configuration.BaseEntity.DomainIdentifier;
         // A session proxy on the entity takes priority and also enables persistent caching.
         // Without one, the entity's own security properties and token provider are used and there
         // is no persistent cache.
         if (businessEntity.UserSessionProxy != null)
         {
            userSessionProxy = businessEntity.UserSessionProxy;
            securityProperties = userSessionProxy.SecurityProperties;
            userAccessTokenProvider = businessEntity.UserSessionProxy;
            persistentBasementCallCache = businessEntity.UserSessionProxy;
         }
         else
         {
            securityProperties = businessEntity.SessionSecurityProperties;
            userAccessTokenProvider = businessEntity.UserAccessTokenProvider;
         }
         this.businessEntity = businessEntity;
         if (businessEntity.DataObjectCacheController != null) dataObjectCacheController = businessEntity.DataObjectCacheController;
         // The solution name comes from the solution configuration first, then from the "Solution"
         // security property, and otherwise is empty.
         if (businessEntity.SolutionConfiguration != null)
            solutionName = businessEntity.SolutionConfiguration.Name;
         else if(securityProperties != null)
            solutionName = securityProperties.Find(p => p.Mapping.PropertyName == "Solution").ValueToString;
         else
            solutionName = "";
         basementCallCache = new SilverBasementCallCache();
      }

      public XmlDocument ApplicationDocument
      {
         get{
            return applicationDocument;
         }
      }

      public String SolutionName
      {
         get{
            return solutionName;
         }
      }
      
      public String Domain
      {
         get{
            return domain;
         }
      }

      public String Identifier
      {
      	get{
            return identifier; 
         }
      }

      public BusinessEntityProperties SecurityProperties
      {
         get{
            return securityProperties;
         }
      }

      public IPersistentBasementCallCache PersistentBasementCallCache
      {
         get{
            return persistentBasementCallCache;
         }
      }

      public IUserAccessTokenProvider UserAccessTokenProvider
      {
         get{
            return userAccessTokenProvider;
         }
      }

      public ISilverUserSessionProxy UserSessionProxy
      {
         get{
            return userSessionProxy;
         }
      }

      public SilverDataObjectCacheController DataObjectCacheController
      {
         get{
            return dataObjectCacheController;
         }
      }

      public IBusinessEntity BusinessEntity
      {
         get{
            return businessEntity;
         }
      }

      public SilverBasementCallCache BasementCallCache
      {
         get{
            return basementCallCache;
         }
      }
   }
}
