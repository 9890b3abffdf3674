
/*
 * Three string settings, all empty by default, which PrivilegedActionSecurity inherits.
 */
namespace Silver.Security
{
    public class PrivilegedActionBase
    {
        public string Action { get; set; } = "";
        public string ClientKey { get; set; } = "";
        public string Name { get; set; } = "";
    }
}
