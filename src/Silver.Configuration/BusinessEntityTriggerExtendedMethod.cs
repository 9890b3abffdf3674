
/*
 * Names one extended method of a trigger, with success and failure messages and flags for showing
 * user errors and notifications.
 */
namespace Silver.Configuration
{
    public class BusinessEntityTriggerExtendedMethod
    {
        public string FailureMessage { get; set; } = "";
        public string MethodName { get; set; } = "";
        public bool ShowUserErrors { get; set; }
        public bool ShowUserNotifications { get; set; }
        public string SuccessMessage { get; set; } = "";
    }
}
