
/*
 * Describes a validation parameter by domain, identifier, name and value; the name and the value
 * each may also have a basement call, null by default.
 */
namespace Silver.Configuration
{
    public class BusinessEntityValidationParameter
    {
        public string Domain { get; set; } = "";
        public string Identifier { get; set; } = "";
        public string Name { get; set; } = "";
        public BasementCallConfiguration NameBasementCall { get; set; }
        public string Value { get; set; } = "";
        public BasementCallConfiguration ValueBasementCall { get; set; }
    }
}
