
/*
 * A parameter kind paired with a string value that is empty by default.
 */
namespace Silver.Models.SilverModels
{
    public class SilverParameter
    {
        public SilverParameterType ParameterType { get; set; }
        public string Value { get; set; } = "";
    }
}
