
namespace Silver.Configuration
{
    public class SilverBusinessEntityConfiguration
    {
        public BusinessEntityConfiguration Base { get; set; }
        public string Name { get; set; } = "";
    }
}
