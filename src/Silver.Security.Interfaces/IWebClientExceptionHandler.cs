
namespace Silver.Security.Interfaces
{
    public interface IWebClientExceptionHandler
    {
    }
}
