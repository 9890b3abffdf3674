
/*
 * Adds a control type, hyperlink type and label text to LabelControlConfiguration, each empty by
 * default.
 */
namespace Silver.Configuration
{
    public class BaseEntityPropertyMappingLabel : LabelControlConfiguration
    {
        public string ControlType { get; set; } = "";
        public string HyperlinkType { get; set; } = "";
        public string LabelText { get; set; } = "";
    }
}
