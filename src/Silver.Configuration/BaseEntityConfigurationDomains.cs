
namespace Silver.Configuration
{
    public class BaseEntityConfigurationDomains
    {
        public BaseEntityConfigurationDomainsESCRepository ESCRepository { get; set; }
        public BaseEntityConfigurationDomainsESE ESE { get; set; }
        public BaseEntityConfigurationDomainsESERepository ESERepository { get; set; }
        public BaseEntityConfigurationDomainsExactOnline ExactOnline { get; set; }
        public BaseEntityConfigurationDomainsOData OData { get; set; }
        public OleDBBaseEntityConfiguration OleDB { get; set; }
    }
}
