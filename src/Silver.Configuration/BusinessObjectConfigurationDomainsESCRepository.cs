
/*
 * Holds the controller configuration file name and configuration server address for this domain.
 */
namespace Silver.Configuration
{
    public class BusinessObjectConfigurationDomainsESCRepository
    {
        public string SilverBusinessControllerConfigurationFileName { get; set; } = "";
        public string SilverConfigurationServerAddress { get; set; } = "";
    }
}
