using System.Collections.Generic;
using System.IO;
using System.Xml;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Security;

namespace Example
{
    /// <summary>
    /// The Exact Online jobs against the stand-in at a root URL: a contract fetched with its Exact Online
    /// account lookup, and the completion of the domain's division into Xml/SilverApplication.xml.
    /// </summary>
    public static class ExactOnlineJobs
    {
        public const string Identifier = "Exact";

        public static void Run(Host host, string root)
        {
            AddDomain(host, root);
            BusinessEntity contract = Lookup(host);
            Program.PrintErrors("lookup", contract.Errors);
            Program.Print("lookup", "contract " + contract.Property("Code").ValueToString + ", account " + contract.Property("AccountCode").ValueToString
                + " (" + contract.Property("AccountCode").LookUpValue + ")");

            string rootDirectory = Path.Combine(Path.GetTempPath(), "silver-example-application");
            Directory.CreateDirectory(Path.Combine(rootDirectory, "Xml"));
            File.WriteAllText(Path.Combine(rootDirectory, "Xml", "SilverApplication.xml"), "<SilverApplication><Solutions><Solution name=\"" + host.Solution.Name
                + "\"><Domains><ExactOnlineDomains><ExactOnline identifier=\"" + Identifier + "\" /></ExactOnlineDomains></Domains></Solution></Solutions></SilverApplication>");
            DomainCompletion completion = CompleteDomain(host, rootDirectory);
            bool saved = completion.Save();
            Program.PrintErrors("division", completion.Errors);
            XmlDocument application = new XmlDocument();
            application.Load(Path.Combine(rootDirectory, "Xml", "SilverApplication.xml"));
            Program.Print("division", "completed " + string.Join(",", completion.CompletedDomainIdentifiers) + (saved ? ", saved" : ", not saved") + " division "
                + application.SelectSingleNode("//ExactOnline/@division")?.Value);
        }

        /// <summary>
        /// The solution's Exact Online domain: an OData domain of type ExactOnline with an authorization profile and no division yet.
        /// </summary>
        public static void AddDomain(Host host, string root)
        {
            host.Solution.Domains.OData.Add(new SilverSolutionDomainOData { Identifier = Identifier, ODataType = "ExactOnline", BaseURL = root, AuthorizationProfileId = "example-profile" });
        }

        /// <summary>
        /// A contract for account 100 in a new table, fetched back; its account name comes from Exact Online.
        /// </summary>
        public static BusinessEntity Lookup(Host host)
        {
            SilverOleDBController controller = new SilverOleDBController();
            controller.CreateTable("Contract", "[Code] nvarchar(20) PRIMARY KEY, [AccountCode] nvarchar(20)", host.Solution.Domains.OleDB[0].ConnectionString);
            Program.PrintErrors("tables", controller.Errors);
            OleDbJobs.Add(host, "Contract", "Code", "C-1", "AccountCode", "100");
            return host.Fetch("Contract", "C-1");
        }

        /// <summary>
        /// Reads the current division and its divisions from the domain's service; Save then writes the division.
        /// </summary>
        public static DomainCompletion CompleteDomain(Host host, string rootDirectory)
        {
            List<SilverUserAccessToken> tokens = new List<SilverUserAccessToken> { host.GetUserAccessToken("OData", Identifier) };
            DomainCompletion completion = new DomainCompletion(rootDirectory, tokens, host.Solution, host);
            completion.Execute(new List<string> { Identifier });
            return completion;
        }
    }
}
