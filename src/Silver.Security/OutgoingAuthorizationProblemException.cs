using System;

namespace Silver.Security
{
    /// <summary>
    /// An outgoing call cannot be authorized; callers let it pass their general error handling.
    /// </summary>
    public class OutgoingAuthorizationProblemException : Exception
    {
        public OutgoingAuthorizationProblemException(object solutionId, string authorizationProfileId, OutgoingAuthorizationFailure failure, string message)
            : base(message + " (" + failure + ", solution '" + solutionId + "', authorization profile '" + authorizationProfileId + "')")
        {
        }
    }
}
