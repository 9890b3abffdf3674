
namespace Silver.Configuration
{
    public class BusinessObjectConfigurationDomainOleDB
    {
        public object ConnectionString { get; set; }
    }
}
