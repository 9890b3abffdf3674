
/*
 * Names one field for a select append; the name is empty by default.
 */
namespace Silver.Configuration
{
    public class LookUpQueryExtensionsSelectAppend
    {
        public string FieldName { get; set; } = "";
    }
}
