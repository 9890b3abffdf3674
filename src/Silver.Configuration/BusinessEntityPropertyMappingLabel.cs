
/*
 * Holds a property's label settings: style attribute, control type, domain, identifier, label
 * text, lookup, navigate URL and URL construction. The label text and the style validator each
 * pair a function string with an optional basement call. Every object-typed member starts null.
 */
namespace Silver.Configuration
{
    public class BusinessEntityPropertyMappingLabel
    {
        public string ControlStyleAttribute { get; set; } = "";
        public BasementCallConfiguration ControlStyleValidatorBasementCall { get; set; }
        public string ControlStyleValidatorFunction { get; set; } = "";
        public string ControlType { get; set; } = "";
        public string Domain { get; set; } = "";
        public string Identifier { get; set; } = "";
        public string LabelText { get; set; } = "";
        public BasementCallConfiguration LabelTextBasementCall { get; set; }
        public string LabelTextFunction { get; set; } = "";
        public LookUpConfiguration LookUp { get; set; }
        public BusinessEntityPropertyMappingLabelNavigateUrl NavigateUrl { get; set; }
        public UrlConstruction UrlConstruction { get; set; }
    }
}
