
/*
 * Pairs a field name with a QueryOrderByDirections value.
 */
namespace Silver.Configuration
{
    public class LookUpQueryExtensionsOrderByAppend
    {
        public QueryOrderByDirections Direction { get; set; }
        public string FieldName { get; set; } = "";
    }
}
