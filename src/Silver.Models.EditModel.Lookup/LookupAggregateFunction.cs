
namespace Silver.Models.EditModel.Lookup
{
    /// <summary>
    /// Callers spell the extremes both ways; Max and Maximum (Min and Minimum) are one value.
    /// </summary>
    public enum LookupAggregateFunction
    {
        Count,
        Sum,
        Average,
        Min,
        Minimum = Min,
        Max,
        Maximum = Max
    }
}
