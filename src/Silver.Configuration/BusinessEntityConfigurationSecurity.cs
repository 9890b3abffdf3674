/*
 * Holds the security settings of a business entity: flags for external and internal users, a
 * string for each of the four CRUD operations with a matching reply string, and lists of
 * exceptions, filters and pre-checks that start empty.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BusinessEntityConfigurationSecurity
    {
        /// <summary>
        /// Both user flags start false in a new instance.
        /// </summary>
        public bool AllowExternalUser { get; set; }
        public bool AllowInternalUser { get; set; }
        public string Create { get; set; } = "";
        public string CreateReply { get; set; } = "";
        public string Delete { get; set; } = "";
        public string DeleteReply { get; set; } = "";
        public List<BusinessEntitySecurityException> Exceptions { get; set; } = new List<BusinessEntitySecurityException>();
        public List<BusinessEntitySecurityFilter> Filters { get; set; } = new List<BusinessEntitySecurityFilter>();
        public List<BusinessEntitySecurityPreCheck> PreChecks { get; set; } = new List<BusinessEntitySecurityPreCheck>();
        public string Retrieve { get; set; } = "";
        public string RetrieveReply { get; set; } = "";
        public string Update { get; set; } = "";
        public string UpdateReply { get; set; } = "";
    }
}
