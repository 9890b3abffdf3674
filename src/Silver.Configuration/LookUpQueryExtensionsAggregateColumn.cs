using Silver.Core;
using Silver.Models.EditModel.Lookup;

namespace Silver.Configuration
{
    public class LookUpQueryExtensionsAggregateColumn
    {
        public string Alias { get; set; } = "";
        public Errors Errors { get; set; }
        public string FieldName { get; set; } = "";
        public LookupAggregateFunction Function { get; set; }
    }
}
