/*
 * Settings for one list, given to rules through an interface that adds no members. Base, Domains
 * and ExcludeProperties start as new objects. EntityConfiguration stays null until assigned, and
 * MaxPages starts at zero.
 */
using Silver.Rules.Interfaces;

namespace Silver.Configuration
{
    public class SilverBusinessEntityListConfiguration : IRuleSilverBusinessEntityListConfiguration
    {
        public BusinessEntityListConfiguration Base { get; set; } = new BusinessEntityListConfiguration();
        public SilverBusinessEntityListConfigurationDomains Domains { get; set; } = new SilverBusinessEntityListConfigurationDomains();
        public SilverBusinessEntityConfiguration EntityConfiguration { get; set; }
        public SilverBusinessEntityListExcludeProperties ExcludeProperties { get; set; } = new SilverBusinessEntityListExcludeProperties();
        public int MaxPages { get; set; }
        public string Name { get; set; } = "";
        public string UiName { get; set; } = "";
    }
}
