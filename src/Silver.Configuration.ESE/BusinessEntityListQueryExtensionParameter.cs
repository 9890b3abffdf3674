
namespace Silver.Configuration.ESE
{
    public class BusinessEntityListQueryExtensionParameter
    {
        public string PropertyName { get; set; } = "";
    }
}
