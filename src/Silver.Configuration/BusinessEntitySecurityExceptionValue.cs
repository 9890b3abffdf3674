
/*
 * Wraps a single exception value string, which starts empty.
 */
namespace Silver.Configuration
{
    public class BusinessEntitySecurityExceptionValue
    {
        public string Value { get; set; } = "";
    }
}
