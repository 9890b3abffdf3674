
/*
 * Holds a business object's settings for four domains: ESCRepository, ESERepository, OData and
 * OleDB. Each is created with the instance, so a new object has no null domain.
 */
namespace Silver.Configuration
{
    public class BusinessObjectConfigurationDomains
    {
        public BusinessObjectConfigurationDomainsESCRepository ESCRepository { get; set; } = new BusinessObjectConfigurationDomainsESCRepository();
        public BusinessObjectConfigurationDomainsESERepository ESERepository { get; set; } = new BusinessObjectConfigurationDomainsESERepository();
        public BusinessObjectConfigurationDomainsOData OData { get; set; } = new BusinessObjectConfigurationDomainsOData();
        public BusinessObjectConfigurationDomainOleDB OleDB { get; set; } = new BusinessObjectConfigurationDomainOleDB();
    }
}
