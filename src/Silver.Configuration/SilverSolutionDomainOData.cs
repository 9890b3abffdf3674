
/*
 * One OData source: identifier, base address, type, authorization profile id, and a collection of
 * extra name-value settings whose names ignore case, created empty.
 */
namespace Silver.Configuration
{
    public class SilverSolutionDomainOData
    {
        public string AuthorizationProfileId { get; set; } = "";
        public string BaseURL { get; set; } = "";
        public SilverSolutionDomainODataExtendedProperties ExtendedProperties { get; set; } = new SilverSolutionDomainODataExtendedProperties();
        public string Identifier { get; set; } = "";
        public string ODataType { get; set; } = "";
    }
}
