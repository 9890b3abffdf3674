/*
 * Base type for domain property objects, which are held in a cache per solution and keyed by
 * identifier. GetDomainPropertiesBase returns the cached instance or builds one through
 * DomainPropertiesBaseFactory and adds it to the cache. The factory maps domain strings to the
 * SilverOleDBProperties or SilverODataProperties subclasses. Each instance carries a base domain,
 * a domain and an identifier, and Compatible compares them.
 */
using Silver.Core;
using Silver.Cache;
using Silver.Cache.Interfaces;

namespace Silver.BusinessEntities
{
    public class SilverDomainPropertiesBase : ICacheable
    {
        private string baseDomain = "";
        private string domain = "";
        private string identifier = "";
        private Errors errors = new Errors();

        /// <summary>
        /// The lookup uses only the identifier as the key within the solution's cache, so a later
        /// call with the same identifier but another domain gets the first cached object back.
        /// </summary>
        public static SilverDomainPropertiesBase GetDomainPropertiesBase(string solutionName, string domain, string identifier)
        {
            SilverDomainPropertiesBase dpb = null;

            ICacheable value = SilverDomainPropertiesCache.GetCache(solutionName).Get(identifier);

            if (value != null)
            {
                dpb = (SilverDomainPropertiesBase)value;
            }
            else
            {
                // An unrecognized domain makes the factory return null, and this method then
                // returns that null.
                dpb = DomainPropertiesBaseFactory(domain, identifier);
                SilverDomainPropertiesCache.GetCache(solutionName).Add(identifier, dpb);
            }

            return dpb;
        }

        /// <summary>
        /// Domain names are matched exactly and case-sensitively: OleDB and ESE share
        /// SilverOleDBProperties, OData and ExactOnline share SilverODataProperties, and anything
        /// else yields null.
        /// </summary>
        public static SilverDomainPropertiesBase DomainPropertiesBaseFactory(string domain, string identifier)
        {
            switch (domain)
            {
                case "OleDB":
                    return new SilverOleDBProperties(domain, identifier);
                case "ESE":
                    return new SilverOleDBProperties(domain, identifier);
                case "OData":
                    return new SilverODataProperties(domain, identifier);
                case "ExactOnline":
                    return new SilverODataProperties(domain, identifier);
                default:
                    return null;
            }
        }

        public SilverDomainPropertiesBase(string baseDomain, string domain, string identifier)
        {
            this.baseDomain = baseDomain;
            this.domain = domain;
            this.identifier = identifier;
        }

        /// <summary>
        /// Two instances are compatible when their domain and identifier match; baseDomain is not
        /// compared, and subclasses may override the check.
        /// </summary>
        public virtual bool Compatible(SilverDomainPropertiesBase propertiesBase)
        {
            return ((this.domain == propertiesBase.domain) && (this.identifier == propertiesBase.identifier));
        }

        public string BaseDomain
        {
            get { return this.baseDomain; }
        }
        public string Domain
        {
            get { return this.domain; }
        }

        public string Identifier
        {
            get { return this.identifier; }
        }

        public Errors Errors
        {
            get { return errors; }
        }
    }
}
