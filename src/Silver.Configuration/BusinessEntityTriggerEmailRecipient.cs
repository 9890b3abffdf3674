
/*
 * Describes one email recipient of a trigger: address, subject, an HTML-body flag, success and
 * failure messages, and flags for showing user errors and notifications.
 */
namespace Silver.Configuration
{
    public class BusinessEntityTriggerEmailRecipient
    {
        public string EmailAddress { get; set; } = "";
        public bool EmailBodyIsHtml { get; set; }
        public string EmailSubject { get; set; } = "";
        public string FailureMessage { get; set; } = "";
        public bool ShowUserErrors { get; set; }
        public bool ShowUserNotifications { get; set; }
        public string SuccessMessage { get; set; } = "";
    }
}
