
/*
 * Carries a user's token together with the solution, domain, type and authorization profile it
 * belongs to. ODataWebClientService sends AccessToken as a bearer header and leaves the header out
 * when the token is empty.
 */
namespace Silver.Security
{
    public class SilverUserAccessToken
    {
        /// <summary>
        /// The token that outgoing OData calls send.
        /// </summary>
        public string AccessToken { get; set; } = "";
        public string AuthorizationProfileId { get; set; } = "";
        public string Domain { get; set; } = "";
        public string Identifier { get; set; } = "";
        public string ODataType { get; set; } = "";
        public object SolutionId { get; set; }
        public string SolutionName { get; set; } = "";
        public bool Trace { get; set; }
    }
}
