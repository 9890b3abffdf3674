
namespace Silver.Core
{
    public class Error
    {
        public Error(string v)
        {
        }
        public ErrorType ErrorType { get; set; }
        public string Message { get; set; } = "";
    }
}
