
/*
 * An empty class with no members beyond those of object.
 */
namespace Silver.Configuration
{
    public class SilverBusinessEntityPropertyConfiguration
    {
    }
}
