
/*
 * An empty class with no members, so its instances carry no data.
 */
namespace Silver.Configuration
{
    public class BusinessEntityPreValidation
    {
    }
}
