
/*
 * Unsorted equals None, zero; ASC equals Ascending, one; Descending is two.
 */
namespace Silver.Configuration
{
    public enum OrderPropertyDefaultSortOrder
    {
        None,
        Unsorted = None,
        Ascending,
        ASC = Ascending,
        Descending
    }
}
