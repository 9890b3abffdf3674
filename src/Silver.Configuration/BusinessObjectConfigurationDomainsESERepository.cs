
namespace Silver.Configuration
{
    public class BusinessObjectConfigurationDomainsESERepository
    {
        public object OleDBConnectionString { get; set; }
        public string SilverBusinessControllerConfigurationFileName { get; set; } = "";
        public string SilverConfigurationServerAddress { get; set; } = "";
    }
}
