
namespace Silver.Basement
{
    public enum SegmentTypes
    {
        KeyValuePair
    }
}
