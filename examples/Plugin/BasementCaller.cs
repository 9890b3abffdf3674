/*
 * Base of the basement classes. It holds the context properties the library sets before calling a
 * method, plus an Errors collection that methods such as CustomerRules.Fails add to.
 */
using System;
using System.Xml;
using Silver.Cache;
using Silver.Core;
using Silver.Security.Interfaces;

namespace Silver.Basement
{
    /// <summary>
    /// What the library hands to every basement class before it calls a method.
    /// </summary>
    public abstract class BasementCaller : IBasementCaller
    {
        public XmlDocument ApplicationDocument { get; set; }
        public SilverDataObjectCacheController DataObjectCacheController { get; set; }
        public string Domain { get; set; }
        public string DomainIdentifier { get; set; }
        /// <summary>
        /// Get-only and created with the instance, so callers can add to it but not replace it.
        /// </summary>
        public Errors Errors { get; } = new Errors();
        public Guid PublisherID { get; set; }
        public string SolutionName { get; set; }
        public Guid TemplateID { get; set; }
        public IUserAccessTokenProvider UserAccessTokenProvider { get; set; }
        public IWebClientExceptionHandler WebClientExceptionHandler { get; set; }
    }
}
