
/*
 * Holds a lookup's settings for six domains, one object per domain. Each is created with the
 * instance, so a new object has no null domain. Of these, only the OleDB settings carry table,
 * column and query details.
 */
namespace Silver.Configuration
{
    public class LookUpConfigurationDomains
    {
        public LookUpConfigurationDomainsESCRepository ESCRepository { get; set; } = new LookUpConfigurationDomainsESCRepository();
        public LookUpConfigurationDomainsESE ESE { get; set; } = new LookUpConfigurationDomainsESE();
        public LookUpConfigurationDomainsESERepository ESERepository { get; set; } = new LookUpConfigurationDomainsESERepository();
        public LookUpConfigurationDomainsExactOnline ExactOnline { get; set; } = new LookUpConfigurationDomainsExactOnline();
        public LookUpConfigurationDomainsOData OData { get; set; } = new LookUpConfigurationDomainsOData();
        public LookUpConfigurationDomainsOleDB OleDB { get; set; } = new LookUpConfigurationDomainsOleDB();
    }
}
