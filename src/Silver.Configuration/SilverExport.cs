
/*
 * Two lower-case-named string settings, a domain and an identifier, both empty by default.
 */
namespace Silver.Configuration
{
    public class SilverExport
    {
        public string basementDomain { get; set; } = "";
        public string basementIdentifier { get; set; } = "";
    }
}
