
namespace Silver.Models
{
    public class SearchFieldModel
    {
        public SearchFieldModel(string v)
        {
        }
        public string PropertyName { get; set; } = "";
    }
}
