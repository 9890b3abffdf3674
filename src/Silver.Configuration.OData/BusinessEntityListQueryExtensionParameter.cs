
namespace Silver.Configuration.OData
{
    public class BusinessEntityListQueryExtensionParameter
    {
        public string PropertyName { get; set; } = "";
    }
}
