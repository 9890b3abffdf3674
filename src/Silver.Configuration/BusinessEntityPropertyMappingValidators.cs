
/*
 * Holds one RequiredField flag, which starts false in a new instance.
 */
namespace Silver.Configuration
{
    public class BusinessEntityPropertyMappingValidators
    {
        public bool RequiredField { get; set; }
    }
}
