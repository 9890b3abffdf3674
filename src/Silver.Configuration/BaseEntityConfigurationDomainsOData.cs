
/*
 * OData service name and identifier; BetaMode defaults to false.
 */
namespace Silver.Configuration
{
    public class BaseEntityConfigurationDomainsOData
    {
        public bool BetaMode { get; set; }
        public string Identifier { get; set; } = "";
        public string ServiceName { get; set; } = "";
    }
}
