using System.Collections.Generic;

namespace Silver.Basement
{
    public class BasementCallConstructionParameter
    {
        public string DataType { get; set; } = "";
        public List<BasementCallConstructionParameterSegment> Segments { get; set; } = new List<BasementCallConstructionParameterSegment>();
        public string Value { get; set; } = "";
    }
}
