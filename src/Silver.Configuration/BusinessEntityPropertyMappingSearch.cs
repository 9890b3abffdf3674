
/*
 * Holds a property's search settings: the default search value and range end value, each with an
 * optional basement call, plus domain, identifier, lookup and the search-field flag with its own
 * call and function. Every basement call and LookUp start null.
 */
namespace Silver.Configuration
{
    public class BusinessEntityPropertyMappingSearch
    {
        public string DefaultSearchRangeEndValue { get; set; } = "";
        public BasementCallConfiguration DefaultSearchRangeEndValueBasementCall { get; set; }
        public string DefaultSearchValue { get; set; } = "";
        public BasementCallConfiguration DefaultSearchValueBasementCall { get; set; }
        public string Domain { get; set; } = "";
        public string Identifier { get; set; } = "";
        public LookUpConfiguration LookUp { get; set; }
        public bool SearchField { get; set; }
        public BasementCallConfiguration SearchFieldBasementCall { get; set; }
        public string SearchFieldFunction { get; set; } = "";
    }
}
