
namespace Silver.Configuration.OData
{
    public class BusinessEntityListQueryExtensionsWhereAppend
    {
        public string DataType { get; set; } = "";
        public string Operator { get; set; } = "";
        public string PropertyName { get; set; } = "";
        public string PropertyValue { get; set; } = "";
    }
}
