
namespace Silver.Configuration
{
    public enum OrderPropertyDefaultSortOrder
    {
        ASC,
        Ascending,
        Descending,
        None,
        Unsorted
    }
}
