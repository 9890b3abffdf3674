
namespace Silver.Configuration
{
    public class BusinessObjectConfigurationDomains
    {
        public BusinessObjectConfigurationDomainsESCRepository ESCRepository { get; set; }
        public BusinessObjectConfigurationDomainsESERepository ESERepository { get; set; }
        public BusinessObjectConfigurationDomainsOData OData { get; set; }
        public BusinessObjectConfigurationDomainOleDB OleDB { get; set; }
    }
}
