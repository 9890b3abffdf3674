
/*
 * The ESE repository column of one property, empty by default.
 */
namespace Silver.Configuration
{
    public class BaseEntityPropertyMappingDomainsESERepository
    {
        public string DataColumnName { get; set; } = "";
    }
}
