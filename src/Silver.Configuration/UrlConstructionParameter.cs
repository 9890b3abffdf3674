
/*
 * One name-value pair for an address; both strings default to empty.
 */
namespace Silver.Configuration
{
    public class UrlConstructionParameter
    {
        public string Name { get; set; } = "";
        public string Value { get; set; } = "";
    }
}
