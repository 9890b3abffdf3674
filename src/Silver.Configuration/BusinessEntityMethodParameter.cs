
/*
 * Describes one method parameter by domain, identifier, property name and new value; only
 * NewPropertyValueBasementCall starts null.
 */
namespace Silver.Configuration
{
    public class BusinessEntityMethodParameter
    {
        public string Domain { get; set; } = "";
        public string Identifier { get; set; } = "";
        public string NewPropertyValue { get; set; } = "";
        public BasementCallConfiguration NewPropertyValueBasementCall { get; set; }
        public string PropertyName { get; set; } = "";
    }
}
