
namespace Silver.Configuration
{
    public class BaseEntityPropertyMappings
    {
    }
}
