
/*
 * Groups the backend settings of a base entity, one object per backend: ESC repository, ESE, ESE
 * repository, Exact Online, OData and OleDB. Each starts as a fresh instance, so every backend's
 * settings object is present even when that backend goes unused.
 */
namespace Silver.Configuration
{
    public class BaseEntityConfigurationDomains
    {
        public BaseEntityConfigurationDomainsESCRepository ESCRepository { get; set; } = new BaseEntityConfigurationDomainsESCRepository();
        public BaseEntityConfigurationDomainsESE ESE { get; set; } = new BaseEntityConfigurationDomainsESE();
        public BaseEntityConfigurationDomainsESERepository ESERepository { get; set; } = new BaseEntityConfigurationDomainsESERepository();
        public BaseEntityConfigurationDomainsExactOnline ExactOnline { get; set; } = new BaseEntityConfigurationDomainsExactOnline();
        public BaseEntityConfigurationDomainsOData OData { get; set; } = new BaseEntityConfigurationDomainsOData();
        public OleDBBaseEntityConfiguration OleDB { get; set; } = new OleDBBaseEntityConfiguration();
    }
}
