
/*
 * The ESC repository column of one property, empty by default.
 */
namespace Silver.Configuration
{
    public class BaseEntityPropertyMappingDomainsESCRepository
    {
        public string DataColumnName { get; set; } = "";
    }
}
