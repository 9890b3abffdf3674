
/*
 * The OData property name of one mapped property, empty by default.
 */
namespace Silver.Configuration
{
    public class BaseEntityPropertyMappingDomainsOData
    {
        public string PropertyName { get; set; } = "";
    }
}
