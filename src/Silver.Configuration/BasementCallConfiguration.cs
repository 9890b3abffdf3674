
/*
 * Holds the settings of one basement call as plain settable properties; every string starts empty
 * rather than null, and KeepPersistent starts false.
 */
namespace Silver.Configuration
{
    public class BasementCallConfiguration
    {
        public string BasementCall { get; set; } = "";
        public string BasementDomain { get; set; } = "";
        public string BasementDomainIdentifier { get; set; } = "";
        public bool KeepPersistent { get; set; }
        public string Name { get; set; } = "";
    }
}
