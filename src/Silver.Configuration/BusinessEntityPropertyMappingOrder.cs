
/*
 * OrderDirection defaults to None, whose value is zero, and OrderField defaults to false.
 */
namespace Silver.Configuration
{
    public class BusinessEntityPropertyMappingOrder
    {
        public OrderPropertyDefaultSortOrder OrderDirection { get; set; }
        public bool OrderField { get; set; }
    }
}
