/*
 * Describes one constraint: basement domain and identifier, class name, data type, operator and
 * property name. The property value is held as a string, alongside an optional basement call and
 * an optional SilverParameter. PropertyNameParameter and those two optional members start null.
 */
using Silver.Models.SilverModels;

namespace Silver.Configuration
{
    public class ConstraintBase
    {
        public string BasementDomain { get; set; } = "";
        public string BasementDomainIdentifier { get; set; } = "";
        public string ClassName { get; set; } = "";
        public string DataType { get; set; } = "";
        public string Operator { get; set; } = "";
        public string PropertyName { get; set; } = "";
        public ConstraintBasePropertyNameParameter PropertyNameParameter { get; set; }
        public string PropertyValue { get; set; } = "";
        public BasementCallConfiguration PropertyValueBasementCall { get; set; }
        public SilverParameter PropertyValueParameter { get; set; }
    }
}
