
namespace Silver.Configuration.OleDB
{
    public class BusinessEntityListQueryExtensionsOrderByAppend
    {
        public string PropertyName { get; set; } = "";
    }
}
