
namespace Silver.Configuration.OleDB
{
    public class BusinessEntityListQueryExtensionsWhereAppend
    {
        public string DataType { get; set; } = "";
        public string InLookUp { get; set; } = "";
        public string InValues { get; set; } = "";
        public string Operator { get; set; } = "";
        public string PropertyName { get; set; } = "";
        public string PropertyValue { get; set; } = "";
    }
}
