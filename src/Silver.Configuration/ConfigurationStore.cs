
namespace Silver.Configuration
{
    /// <summary>
    /// Where the configuration in use is kept: the normal store, or the user's session.
    /// </summary>
    public enum ConfigurationStore
    {
        Default,
        Session
    }
}
