

/*
 * Groups the backend settings of one property mapping, one object per backend, each created empty.
 * The OleDB member is qualified as OleDB.BaseEntityPropertyMapping because Silver.Configuration
 * has a BaseEntityPropertyMapping class of its own.
 */
namespace Silver.Configuration
{
    public class BaseEntityPropertyMappingDomains
    {
        public BaseEntityPropertyMappingDomainsESCRepository ESCRepository { get; set; } = new BaseEntityPropertyMappingDomainsESCRepository();
        public BaseEntityPropertyMappingDomainsESE ESE { get; set; } = new BaseEntityPropertyMappingDomainsESE();
        public BaseEntityPropertyMappingDomainsESERepository ESERepository { get; set; } = new BaseEntityPropertyMappingDomainsESERepository();
        public BaseEntityPropertyMappingDomainsExactOnline ExactOnline { get; set; } = new BaseEntityPropertyMappingDomainsExactOnline();
        public BaseEntityPropertyMappingDomainsOData OData { get; set; } = new BaseEntityPropertyMappingDomainsOData();
        public OleDB.BaseEntityPropertyMapping OleDB { get; set; } = new OleDB.BaseEntityPropertyMapping();
    }
}
