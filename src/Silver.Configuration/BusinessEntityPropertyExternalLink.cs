
/*
 * Pairs an external source with a provider name, both empty by default.
 */
namespace Silver.Configuration
{
    public class BusinessEntityPropertyExternalLink
    {
        public string ExternalSource { get; set; } = "";
        public string ProviderName { get; set; } = "";
    }
}
