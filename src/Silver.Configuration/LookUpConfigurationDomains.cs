
namespace Silver.Configuration
{
    public class LookUpConfigurationDomains
    {
        public LookUpConfigurationDomainsESCRepository ESCRepository { get; set; }
        public LookUpConfigurationDomainsESE ESE { get; set; }
        public LookUpConfigurationDomainsESERepository ESERepository { get; set; }
        public LookUpConfigurationDomainsExactOnline ExactOnline { get; set; }
        public LookUpConfigurationDomainsOData OData { get; set; }
        public LookUpConfigurationDomainsOleDB OleDB { get; set; }
    }
}
