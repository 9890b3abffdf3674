
/*
 * Holds a property's input control settings: control type, domain, identifier, currency and
 * precision, lookup, multi-line and password text boxes, and the recalculation trigger property.
 * ReadOnly, ShowOnAddLink and ShowOnAddNew each come with an optional basement call and a function
 * string, while ShowOnUpdate has neither. LookUp and the three basement calls start null.
 */
namespace Silver.Configuration
{
    public class BusinessEntityPropertyMappingInput
    {
        public string ControlType { get; set; } = "";
        public string Domain { get; set; } = "";
        public string Identifier { get; set; } = "";
        public bool IsCurrency { get; set; }
        public LookUpConfiguration LookUp { get; set; }
        public int PrecisionValue { get; set; }
        public bool ReadOnly { get; set; }
        public BasementCallConfiguration ReadOnlyBasementCall { get; set; }
        public string ReadOnlyFunction { get; set; } = "";
        public string RecalculationTriggerProperty { get; set; } = "";
        public bool Required { get; set; }
        public bool ShowOnAddLink { get; set; }
        public BasementCallConfiguration ShowOnAddLinkBasementCall { get; set; }
        public string ShowOnAddLinkFunction { get; set; } = "";
        public bool ShowOnAddNew { get; set; }
        public BasementCallConfiguration ShowOnAddNewBasementCall { get; set; }
        public string ShowOnAddNewFunction { get; set; } = "";
        public bool ShowOnUpdate { get; set; }
        public bool TextBoxMultiLine { get; set; }
        public bool TextBoxPassword { get; set; }
    }
}
