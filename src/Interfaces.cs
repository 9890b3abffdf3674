/*
 * Declares the shared contracts and enums of the business-entity layer. ISilverBusinessObject
 * describes a named, configurable object with create, retrieve, update, delete, count and validate
 * operations over base and business entities. ISilverUserSessionProxy merges security,
 * token-provider and call-cache roles into one session type. The enums classify sessions, joins,
 * value sources, SQL values, security outcomes and SQL Server editions.
 */
using Silver.Core.Encryption;
using Silver.Core;
using Silver.Core.Security;
using Silver.Configuration;
using System.Security.Claims;

namespace Silver.BusinessEntities
{
    public interface ISilverBusinessObject
    {
        #region Properties
        string Name { get; set; }
        string ConfigurationServiceAddress { get; set; }
        Silver.Core.Errors Errors { get; }
        Silver.Configuration.BusinessObjectConfiguration Configuration { get; }
        BusinessEntityProperties SecurityProperties { get; set; }
        Silver.Security.Interfaces.IUserAccessTokenProvider UserAccessTokenProvider { get; set; }
        #endregion
        #region Functions
        #region Find 
        bool Create(IBaseEntity baseEntity, IBusinessEntity businessEntity);
        /// <summary>
        /// This overload takes a search entity, parameters and a lookup-value flag; the overload
        /// below needs only a master entity.
        /// </summary>
        IBaseEntity Retrieve(IBaseEntity searchEntity, IBusinessEntity businessEntity, BaseEntityProperties parameters, bool includeLookUpValues);
        IBaseEntity Retrieve(IBusinessEntity masterEntity);
        bool Delete(IBaseEntity searchEntity);
        bool Update(IBaseEntity baseEntity, IBusinessEntity businessEntity, bool allowSignatureAlteration);
        int Count(IBaseEntity searchEntity);
        /// <summary>
        /// crudMethod is a plain string, so nothing here limits which values callers pass.
        /// </summary>
        bool Validate(IBaseEntity baseEntity, BaseEntityProperties validationProperties, string crudMethod);
        #endregion
        #endregion

    }
    /// <summary>
    /// Unknown is first, so default(SessionTypes) is Unknown.
    /// </summary>
    public enum SessionTypes
    {
        Unknown,
        User,
        Partner,
        Profile,
        Consumer
    }

    /// <summary>
    /// One object fills every inherited role, so a session can be passed wherever any of those
    /// interfaces is expected.
    /// </summary>
    public interface ISilverUserSessionProxy : ISecurityProperties, Silver.Security.Interfaces.IUserAccessTokenProvider, Silver.Security.Interfaces.IWebServiceTokenProvider, IPersistentBasementCallCache
    {
        #region Properties
        SessionTypes SessionType { get; }
        string LanguageCode { get; }
        #endregion
    }
    public enum JoinType
    {
        Inner,
        LeftOuter
    }
    public delegate void SilverRepeaterEventHandler(object sender, SilverRepeaterEventArgs args);
    /// <summary>
    /// BasementCall is first, so default(ValueEvaluatorType) is BasementCall, not Unknown or None.
    /// </summary>
    public enum ValueEvaluatorType
    {
        BasementCall,
        Basement,
        BusinessEntityProperty,
        SecurityProperty,
        Constant,
        Unknown,
        None
    }
    public enum SQLValueType
    {
        Value,
        Parameter
    }

    public enum SecurityAction
    {
        Block,
        Allow,
        PreCheck
    }
    /// <summary>
    /// Filtered is a third outcome beside blocked and allowed, for the PreCheck action.
    /// </summary>
    public enum PreCheckResults
    {
        Blocked,
        Allowed,
        Filtered
    }
    /// <summary>
    /// Values are explicit so a numeric engine-edition code casts straight to a member; renumbering
    /// would break that.
    /// </summary>
    public enum MSSQLServerEngineEdition
    {
        Unknown = 0,
        Personal = 1,//Desktop Engine (not available for SQL Server 2008 and later versions),
        Standard = 2,//Standard(returned for Standard Edition, Web Edition, and Business Intelligence Edition),
        Enterprise = 3,//Evaluation, Developer, and Enterprise Editions),
        Express = 4,//Express, Express with Tools, and Express with Advanced Services,
        Azure = 5,//SQL Database.
    }
}
