using System.Collections.Generic;

namespace Silver.Basement
{
    public class BasementCallConstructionParameter
    {
        /// <summary>
        /// Null when the call text gives no type; the performer then takes the type of the
        /// property the value refers to, or string.
        /// </summary>
        public string DataType { get; set; }
        public List<BasementCallConstructionParameterSegment> Segments { get; set; } = new List<BasementCallConstructionParameterSegment>();
        public string Value { get; set; } = "";
    }
}
