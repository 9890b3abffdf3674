
/*
 * Marker with no members; DataFetchStrategyCache keeps its entries typed as this interface.
 */
namespace Silver.Cache.Interfaces
{
    public interface ICacheable
    {
    }
}
