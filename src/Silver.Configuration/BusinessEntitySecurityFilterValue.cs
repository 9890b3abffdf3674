
/*
 * Wraps a single filter value string, which starts empty.
 */
namespace Silver.Configuration
{
    public class BusinessEntitySecurityFilterValue
    {
        public string Value { get; set; } = "";
    }
}
