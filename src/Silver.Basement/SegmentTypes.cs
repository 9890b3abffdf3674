
namespace Silver.Basement
{
    public enum SegmentTypes
    {
        /// <summary>"key op value"; the value is in KeyValuePair.</summary>
        KeyValuePair,
        /// <summary>A literal or reference; the text is in Value.</summary>
        Value
    }
}
