
namespace Silver.Models
{
    /// <summary>
    /// A search field for the front end: the property and how it is matched ("Contains", "EQ").
    /// </summary>
    public class SearchFieldModel
    {
        public SearchFieldModel(string searchOperator)
        {
            SearchOperator = searchOperator;
        }

        public string PropertyName { get; set; } = "";
        public string SearchOperator { get; }
    }
}
