
/*
 * Adds client and solution name strings to the base action fields.
 */
namespace Silver.Security
{
    public class PrivilegedActionSecurity : PrivilegedActionBase
    {
        public string Client { get; set; } = "";
        public string SolutionName { get; set; } = "";
    }
}
