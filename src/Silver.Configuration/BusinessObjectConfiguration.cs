
/*
 * Names a business object and holds its domain string, version and per-domain settings, which are
 * created with the instance.
 */
namespace Silver.Configuration
{
    public class BusinessObjectConfiguration
    {
        public string Domain { get; set; } = "";
        public BusinessObjectConfigurationDomains Domains { get; set; } = new BusinessObjectConfigurationDomains();
        public string Name { get; set; } = "";
        public string Version { get; set; } = "";
    }
}
