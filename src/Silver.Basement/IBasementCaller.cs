/*
 * Declares the context a basement caller exposes: the application XML document, the controller
 * that hands out one query cache per domain identifier, the solution and domain names, publisher
 * and template ids, and access-token and exception handlers. Errors has only a getter, so
 * implementers supply the collection and callers add to it rather than replace it.
 */
using System;
using System.Xml;
using Silver.Cache;
using Silver.Core;
using Silver.Security.Interfaces;

namespace Silver.Basement
{
    public interface IBasementCaller
    {
        XmlDocument ApplicationDocument { get; set; }
        SilverDataObjectCacheController DataObjectCacheController { get; set; }
        string Domain { get; set; }
        string DomainIdentifier { get; set; }
        Errors Errors { get; }
        Guid PublisherID { get; set; }
        string SolutionName { get; set; }
        Guid TemplateID { get; set; }
        IUserAccessTokenProvider UserAccessTokenProvider { get; set; }
        IWebClientExceptionHandler WebClientExceptionHandler { get; set; }
    }
}
