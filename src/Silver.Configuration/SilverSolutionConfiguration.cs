using System.Net.Mail;

namespace Silver.Configuration
{
    public class SilverSolutionConfiguration
    {
        public SilverSolutionConfigurationDomains Domains { get; set; }
        public object ID { get; set; }
        public MailAddress MailFromAddress { get; set; }
        public string Name { get; set; } = "";
        public string SmtpServerAddress { get; set; } = "";
        public string SmtpServerPassword { get; set; } = "";
        public int SmtpServerPort { get; set; }
        public string SmtpServerUserDomain { get; set; } = "";
        public string SmtpServerUsername { get; set; } = "";
    }
}
