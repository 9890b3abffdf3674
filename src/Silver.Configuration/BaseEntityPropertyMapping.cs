
/*
 * Maps one property of a base entity: its data type, key and required flags, value format, boolean
 * texts, backend columns in Domains, and input and label control settings.
 */
namespace Silver.Configuration
{
    public class BaseEntityPropertyMapping
    {
        public string BaseEntityName { get; set; } = "";
        public string BaseEntityPropertyName { get; set; } = "";
        public string BooleanFalseValue { get; set; } = "";
        /// <summary>
        /// Starts null, unlike BooleanFalseValue and the other strings here, which start empty.
        /// </summary>
        public string BooleanTrueValue { get; set; }
        public string DataType { get; set; } = "";
        public BaseEntityPropertyMappingDomains Domains { get; set; } = new BaseEntityPropertyMappingDomains();
        public BaseEntityPropertyMappingInput InputControl { get; set; } = new BaseEntityPropertyMappingInput();
        public BaseEntityPropertyMappingLabel LabelControl { get; set; } = new BaseEntityPropertyMappingLabel();
        public bool PrimaryKey { get; set; }
        public string PrimaryKeyComposition { get; set; } = "";
        public bool Required { get; set; }
        public bool TreatAsBoolean { get; set; }
        public string ValueFormat { get; set; } = "";
    }
}
