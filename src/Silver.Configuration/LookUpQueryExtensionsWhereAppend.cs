
/*
 * Describes one where condition: field name, data type, operator, a value or a value function, and
 * an in-values string. All of these start empty.
 */
namespace Silver.Configuration
{
    public class LookUpQueryExtensionsWhereAppend
    {
        public string DataType { get; set; } = "";
        public string FieldName { get; set; } = "";
        public string FieldValue { get; set; } = "";
        public string FieldValueFunction { get; set; } = "";
        public string InValues { get; set; } = "";
        public string Operator { get; set; } = "";
    }
}
