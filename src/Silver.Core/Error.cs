
namespace Silver.Core
{
    public class Error
    {
        public Error(string message)
        {
            Message = message;
        }

        // XmlSerializer needs this and the setters: configuration classes it loads hold Errors lists
        private Error()
        {
        }

        public ErrorType ErrorType { get; set; } = ErrorType.Error;
        public string Message { get; set; }
    }
}
