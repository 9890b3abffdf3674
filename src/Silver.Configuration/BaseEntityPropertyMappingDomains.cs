

namespace Silver.Configuration
{
    public class BaseEntityPropertyMappingDomains
    {
        public BaseEntityPropertyMappingDomainsESCRepository ESCRepository { get; set; }
        public BaseEntityPropertyMappingDomainsESE ESE { get; set; }
        public BaseEntityPropertyMappingDomainsESERepository ESERepository { get; set; }
        public BaseEntityPropertyMappingDomainsExactOnline ExactOnline { get; set; }
        public BaseEntityPropertyMappingDomainsOData OData { get; set; }
        public OleDB.BaseEntityPropertyMapping OleDB { get; set; }
    }
}
