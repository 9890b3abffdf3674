
namespace Silver.Configuration
{
    public class BusinessEntityListConfiguration
    {
        public BusinessEntityListConfigurationDomains Domains { get; set; }
        public BusinessEntityConfiguration EntityConfiguration { get; set; }
        public SilverBusinessEntityListExcludeProperties ExcludeProperties { get; set; }
        public string Name { get; set; } = "";
        public string SilverBusinessControllerConfigurationFileName { get; set; } = "";
        public string SilverConfigurationServerAddress { get; set; } = "";
        public string Version { get; set; } = "";
    }
}
