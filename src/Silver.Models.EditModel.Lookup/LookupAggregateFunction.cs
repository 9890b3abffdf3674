
namespace Silver.Models.EditModel.Lookup
{
    public enum LookupAggregateFunction
    {
        Average,
        Count,
        Max,
        Maximum,
        Min,
        Minimum,
        Sum
    }
}
