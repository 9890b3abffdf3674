
namespace Silver.Configuration.OleDB
{
    public class BusinessEntityListQueryExtensionParameter
    {
        public string PropertyName { get; set; } = "";
    }
}
