
/*
 * Names a property's source by basement domain and identifiers, with flags for signature, add-new
 * and update; IdentifierBasementCall starts null and every flag starts false.
 */
namespace Silver.Configuration
{
    public class BusinessEntityPropertyMappingSource
    {
        public string BasementDomain { get; set; } = "";
        public string BasementIdentifier { get; set; } = "";
        public string Identifier { get; set; } = "";
        public BasementCallConfiguration IdentifierBasementCall { get; set; }
        public bool IsSignature { get; set; }
        public bool OnAddNew { get; set; }
        public bool OnUpdate { get; set; }
    }
}
