
/*
 * ESE column name and property name of one property, both empty.
 */
namespace Silver.Configuration
{
    public class BaseEntityPropertyMappingDomainsESE
    {
        public string DataColumnName { get; set; } = "";
        public string PropertyName { get; set; } = "";
    }
}
