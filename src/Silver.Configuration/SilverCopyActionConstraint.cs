
/*
 * One condition held as strings: property name and value, operator, data type and domain fields,
 * all empty by default. It also has an optional call configuration that stays null.
 */
namespace Silver.Configuration
{
    public class SilverCopyActionConstraint
    {
        public string BasementDomain { get; set; } = "";
        public string BasementDomainIdentifier { get; set; } = "";
        public string DataType { get; set; } = "";
        public string Operator { get; set; } = "";
        public string PropertyName { get; set; } = "";
        public string PropertyValue { get; set; } = "";
        public BasementCallConfiguration PropertyValueBasementCall { get; set; }
    }
}
