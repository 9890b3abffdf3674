using Silver.Rules.Interfaces;

namespace Silver.Configuration
{
    public class SilverBusinessEntityListConfiguration : IRuleSilverBusinessEntityListConfiguration
    {
        public BusinessEntityListConfiguration Base { get; set; }
        public SilverBusinessEntityListConfigurationDomains Domains { get; set; }
        public SilverBusinessEntityConfiguration EntityConfiguration { get; set; }
        public SilverBusinessEntityListExcludeProperties ExcludeProperties { get; set; }
        public int MaxPages { get; set; }
        public string Name { get; set; } = "";
        public string UiName { get; set; } = "";
    }
}
