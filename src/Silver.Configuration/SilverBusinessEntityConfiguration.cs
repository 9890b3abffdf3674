
/*
 * Pairs a name, empty by default, with a base configuration created at construction.
 */
namespace Silver.Configuration
{
    public class SilverBusinessEntityConfiguration
    {
        public BusinessEntityConfiguration Base { get; set; } = new BusinessEntityConfiguration();
        public string Name { get; set; } = "";
    }
}
