
/*
 * Holds the configuration of a business entity list: per-domain query settings, the entity
 * configuration being listed, the properties to exclude, and the controller file name and
 * configuration server address. Every nested object is created with the instance, so none of them
 * starts null.
 */
namespace Silver.Configuration
{
    public class BusinessEntityListConfiguration
    {
        public BusinessEntityListConfigurationDomains Domains { get; set; } = new BusinessEntityListConfigurationDomains();
        public BusinessEntityConfiguration EntityConfiguration { get; set; } = new BusinessEntityConfiguration();
        public SilverBusinessEntityListExcludeProperties ExcludeProperties { get; set; } = new SilverBusinessEntityListExcludeProperties();
        public string Name { get; set; } = "";
        public string SilverBusinessControllerConfigurationFileName { get; set; } = "";
        public string SilverConfigurationServerAddress { get; set; } = "";
        public string Version { get; set; } = "";
    }
}
