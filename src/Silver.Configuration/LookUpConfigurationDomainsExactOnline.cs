
/*
 * Holds a service root URL string, which is empty by default.
 */
namespace Silver.Configuration
{
    public class LookUpConfigurationDomainsExactOnline
    {
        public string ServiceRootURL { get; set; } = "";
    }
}
