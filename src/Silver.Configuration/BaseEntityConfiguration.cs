/*
 * Describes one base entity: its name, business object, domain, domain identifier and version, the
 * settings for each backend in Domains, and its property mappings. Every member starts non-null,
 * as an empty string, object or list.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BaseEntityConfiguration
    {
        public string BusinessObjectName { get; set; } = "";
        public string Domain { get; set; } = "";
        public string DomainIdentifier { get; set; } = "";
        public BaseEntityConfigurationDomains Domains { get; set; } = new BaseEntityConfigurationDomains();
        public string Name { get; set; } = "";
        public List<BaseEntityPropertyMapping> PropertyMappings { get; set; } = new List<BaseEntityPropertyMapping>();
        public string Version { get; set; } = "";
    }
}
