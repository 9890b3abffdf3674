
/*
 * Settings for one solution: identity strings, per-source domain lists created at construction,
 * and SMTP mail-sending settings. Strings default to empty and the port defaults to zero.
 */
namespace Silver.Configuration
{
    public class SilverSolutionConfiguration
    {
        public SilverSolutionConfigurationDomains Domains { get; set; } = new SilverSolutionConfigurationDomains();
        public string ID { get; set; } = "";
        public string MailFromAddress { get; set; } = "";
        public string Name { get; set; } = "";
        public string SmtpServerAddress { get; set; } = "";
        public string SmtpServerPassword { get; set; } = "";
        public int SmtpServerPort { get; set; }
        public string SmtpServerUserDomain { get; set; } = "";
        public string SmtpServerUsername { get; set; } = "";
    }
}
