
namespace Silver.Configuration
{
    public enum QueryOrderByDirections
    {
        ASC,
        Asc,
        DESC
    }
}
