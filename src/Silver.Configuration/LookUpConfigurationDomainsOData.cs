
/*
 * Holds the OData service root URL, which is empty by default.
 */
namespace Silver.Configuration
{
    public class LookUpConfigurationDomainsOData
    {
        public string ServiceRootURL { get; set; } = "";
    }
}
