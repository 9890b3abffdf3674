/*
 * Describes one security filter with the same shape as an exception, using a filter group and
 * filter values instead, plus an OverruleExceptions flag that starts false.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BusinessEntitySecurityFilter
    {
        public string BusinessEntityProperty { get; set; } = "";
        public string CrudMethod { get; set; } = "";
        public string FilterGroup { get; set; } = "";
        public List<BusinessEntitySecurityFilterValue> FilterValues { get; set; } = new List<BusinessEntitySecurityFilterValue>();
        public LookUpConfiguration InLookUpConfiguration { get; set; }
        public string Name { get; set; } = "";
        public string Operator { get; set; } = "";
        public bool OverruleExceptions { get; set; }
    }
}
