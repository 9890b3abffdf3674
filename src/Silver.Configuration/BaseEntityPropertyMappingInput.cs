
/*
 * Adds a control type to InputControlConfiguration, plus read-only, required, encoded-save and
 * encryption flags, all false by default.
 */
namespace Silver.Configuration
{
    public class BaseEntityPropertyMappingInput : InputControlConfiguration
    {
        public string ControlType { get; set; } = "";
        public bool ReadOnly { get; set; }
        public bool Required { get; set; }
        public bool SaveEncoded { get; set; }
        public bool UseEncryption { get; set; }
    }
}
