
/*
 * Topic and topic item names for Exact Online, both empty by default.
 */
namespace Silver.Configuration
{
    public class BaseEntityConfigurationDomainsExactOnline
    {
        public string TopicItemName { get; set; } = "";
        public string TopicName { get; set; } = "";
    }
}
