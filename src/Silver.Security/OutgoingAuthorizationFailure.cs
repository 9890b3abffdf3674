
/*
 * One failure reason; its name goes into the message of OutgoingAuthorizationProblemException.
 */
namespace Silver.Security
{
    public enum OutgoingAuthorizationFailure
    {
        AccessTokenRequired
    }
}
