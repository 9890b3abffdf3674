
/*
 * Inherits case-insensitive name lookup from SilverNameValueCollection and adds nothing.
 */
namespace Silver.Configuration
{
    public class SilverSolutionDomainODataExtendedProperties : SilverNameValueCollection
    {
    }
}
