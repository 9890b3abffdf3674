
/*
 * A single boolean setting, false unless it is set.
 */
namespace Silver.Configuration
{
    public class SilverBusinessEntityConfigurationMapping
    {
        public bool UseLazyLoad { get; set; }
    }
}
