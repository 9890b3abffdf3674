
/*
 * Two sort directions, each with a mixed-case alias of the same value.
 */
namespace Silver.Configuration
{
    public enum QueryOrderByDirections
    {
        ASC,
        Asc = ASC,
        DESC,
        Desc = DESC
    }
}
