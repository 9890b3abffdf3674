
/*
 * Holds one IsActive flag, which starts false in a new instance.
 */
namespace Silver.Configuration
{
    public class BusinessEntityPropertyMappingHideFromUIMethod
    {
        public bool IsActive { get; set; }
    }
}
