
/*
 * The key, operator and trimmed value of a segment read as "key op value".
 */
namespace Silver.Basement
{
    public class BasementCallConstructionParameterSegmentKeyValuePair
    {
        public string Key { get; set; } = "";
        public string Operator { get; set; } = "";
        public object Value { get; set; }
    }
}
