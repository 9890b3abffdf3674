using System;

namespace Silver.Security
{
    public class OutgoingAuthorizationProblemException : Exception
    {
        public OutgoingAuthorizationProblemException(object solutionId, string authorizationProfileId, OutgoingAuthorizationFailure accessTokenRequired, string v)
        {
        }
    }
}
