
/*
 * A marker interface with no members.
 */
namespace Silver.Security.Interfaces
{
    public interface IWebServiceTokenProvider
    {
    }
}
