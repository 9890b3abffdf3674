/*
 * Describes one trigger: its CRUD action, a DoNotIgnore flag, and lists of email recipients and
 * extended methods. CrudAction defaults to Retrieve, the enum's only member.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BusinessEntityTrigger
    {
        public BusinessEntityTriggerCrudAction CrudAction { get; set; }
        public bool DoNotIgnore { get; set; }
        public List<BusinessEntityTriggerEmailRecipient> EmailRecipients { get; set; } = new List<BusinessEntityTriggerEmailRecipient>();
        public List<BusinessEntityTriggerExtendedMethod> ExtendedMethods { get; set; } = new List<BusinessEntityTriggerExtendedMethod>();
    }
}
