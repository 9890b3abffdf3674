/*
 * Describes one security pre-check: action, block message, CRUD method, domain, identifier and
 * priority, a function string with an optional basement call, and lists of exception and filter
 * group names. Priority starts at zero and the lists start empty.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BusinessEntitySecurityPreCheck
    {
        public string Action { get; set; } = "";
        public string Blockmessage { get; set; } = "";
        public string CrudMethod { get; set; } = "";
        public string Domain { get; set; } = "";
        public List<string> ExceptionGroupList { get; set; } = new List<string>();
        public List<string> FilterGroupList { get; set; } = new List<string>();
        public string Function { get; set; } = "";
        public BasementCallConfiguration FunctionBasementCall { get; set; }
        public string Identifier { get; set; } = "";
        public int Priority { get; set; }
    }
}
