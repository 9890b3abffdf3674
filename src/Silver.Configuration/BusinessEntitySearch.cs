
/*
 * Pairs a search's UI name with its URL construction, which is created up front.
 */
namespace Silver.Configuration
{
    public class BusinessEntitySearch
    {
        public string UiName { get; set; } = "";
        public UrlConstruction UrlConstruction { get; set; } = new UrlConstruction();
    }
}
