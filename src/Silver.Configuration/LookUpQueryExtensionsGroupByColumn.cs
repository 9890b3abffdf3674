using Silver.Core;

namespace Silver.Configuration
{
    public class LookUpQueryExtensionsGroupByColumn
    {
        public Errors Errors { get; set; }
        public string FieldName { get; set; } = "";
    }
}
