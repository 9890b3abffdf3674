
namespace Silver.Configuration
{
    public class ConfigurationStore
    {
        public static ConfigurationStore Session { get; set; }
    }
}
