
namespace Silver.Configuration.OleDB
{
    public class BaseEntityPropertyMapping
    {
        public string DataColumnName { get; set; } = "";
    }
}
