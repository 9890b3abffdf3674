/*
 * Pairs a SilverParameterType with a value string that starts empty.
 */
using Silver.Models.SilverModels;

namespace Silver.Configuration
{
    public class ConstraintBasePropertyNameParameter
    {
        public SilverParameterType ParameterType { get; set; }
        public string Value { get; set; } = "";
    }
}
