/*
 * Looks up a user's access token for a domain and an identifier of any type.
 */
using Silver.Security;

namespace Silver.Security.Interfaces
{
    public interface IUserAccessTokenProvider
    {
        SilverUserAccessToken GetUserAccessToken(string domain, object identifier);
    }
}
