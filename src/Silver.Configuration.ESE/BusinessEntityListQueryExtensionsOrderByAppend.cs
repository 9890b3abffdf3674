
namespace Silver.Configuration.ESE
{
    public class BusinessEntityListQueryExtensionsOrderByAppend
    {
        public string PropertyName { get; set; } = "";
    }
}
