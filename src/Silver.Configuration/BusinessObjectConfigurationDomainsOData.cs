
/*
 * Holds the OData service root URL, resource path and identifier.
 */
namespace Silver.Configuration
{
    public class BusinessObjectConfigurationDomainsOData
    {
        public string Identifier { get; set; } = "";
        public string ResourcePath { get; set; } = "";
        public string ServiceRootURL { get; set; } = "";
    }
}
