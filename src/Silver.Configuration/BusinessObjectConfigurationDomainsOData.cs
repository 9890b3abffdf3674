
namespace Silver.Configuration
{
    public class BusinessObjectConfigurationDomainsOData
    {
        public object Identifier { get; set; }
        public string ResourcePath { get; set; } = "";
        public string ServiceRootURL { get; set; } = "";
    }
}
