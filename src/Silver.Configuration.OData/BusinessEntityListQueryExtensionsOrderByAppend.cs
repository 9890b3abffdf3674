
namespace Silver.Configuration.OData
{
    public class BusinessEntityListQueryExtensionsOrderByAppend
    {
        public string PropertyName { get; set; } = "";
    }
}
