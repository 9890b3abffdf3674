
/*
 * Holds a property's list settings: group-by flags, domain, identifier, lookup format and the
 * list-column flag, which has an optional basement call and a function string.
 */
namespace Silver.Configuration
{
    public class BusinessEntityPropertyMappingList
    {
        public bool AllowGroupBy { get; set; }
        public string Domain { get; set; } = "";
        public bool GroupBy { get; set; }
        public string Identifier { get; set; } = "";
        public bool ListColumnField { get; set; }
        public BasementCallConfiguration ListColumnFieldBasementCall { get; set; }
        public string ListColumnFieldFunction { get; set; } = "";
        public string LookUpFormat { get; set; } = "";
    }
}
