
/*
 * One ';'-separated part of a parameter; Type says whether KeyValuePair or Value holds its text.
 */
namespace Silver.Basement
{
    public class BasementCallConstructionParameterSegment
    {
        public BasementCallConstructionParameterSegmentKeyValuePair KeyValuePair { get; set; }
        public SegmentTypes Type { get; set; }
        public object Value { get; set; }
    }
}
