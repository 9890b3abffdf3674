
namespace Silver.Configuration.ESERepository
{
    public class BusinessEntityListQueryExtensionsWhereAppend
    {
        public string Operator { get; set; } = "";
        public string PropertyName { get; set; } = "";
        public string PropertyValue { get; set; } = "";
    }
}
