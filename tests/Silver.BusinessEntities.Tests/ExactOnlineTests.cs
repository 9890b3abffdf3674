/*
 * Runs an ODataService over the example's exactonline.json once per test class and points each
 * test host at it, through the "exactonline" setting and the OData domain that
 * ExactOnlineJobs.AddDomain adds. The lookup tests read an account name through that domain and
 * check the two ways it refuses: a domain with no authorization profile and a catalogue endpoint
 * without GET. The DomainCompletion tests write a minimal SilverApplication.xml in a fresh
 * temporary folder and check whether a division is saved. One test serves its own copy of the data
 * with an extra division, so the shared service keeps the original.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Example;
using Newtonsoft.Json.Linq;
using Silver.Configuration;
using Silver.Configuration.ExactOnline;
using Silver.Security;
using Silver.Stubs.Services;
using Xunit;

namespace Silver.BusinessEntities.Tests
{
    /// <summary>
    /// The OData stand-in serving the example's Exact Online data.
    /// </summary>
    public sealed class ExactOnlineService : IDisposable
    {
        /// <summary>
        /// The service shared by the class's tests, disposed with the fixture.
        /// </summary>
        public readonly ODataService Service;
        /// <summary>
        /// Path of the served data, kept so a test can copy and extend it.
        /// </summary>
        public readonly string DataFile;

        public ExactOnlineService()
        {
            // Walks up from the test binaries' folder until examples/Example/Data/exactonline.json
            // exists beneath it.
            string directory = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(directory, "examples", "Example", "Data", "exactonline.json")))
            {
                directory = Path.GetDirectoryName(directory);
            }
            DataFile = Path.Combine(directory, "examples", "Example", "Data", "exactonline.json");
            Service = new ODataService(DataFile);
            // Tests read the address the service ends up on from BaseAddress.
            Service.Start(0);
        }

        public void Dispose()
        {
            Service.Dispose();
        }
    }

    public class ExactOnlineTests : IClassFixture<ExactOnlineService>
    {
        private readonly string root;
        private readonly string dataFile;

        public ExactOnlineTests(ExactOnlineService service)
        {
            root = service.Service.BaseAddress;
            dataFile = service.DataFile;
        }

        private Host CreateHost()
        {
            // The setting is passed when the host is built, and the OData domain is added after
            // it, both pointing at the same address.
            Host host = TestHost.Create(new Dictionary<string, string> { { "exactonline", root } });
            ExactOnlineJobs.AddDomain(host, root);
            return host;
        }

        [Fact]
        public void Lookup_ReadsTheAccountNameFromExactOnline()
        {
            // The contract's AccountCode lookup value is resolved by a request to the service.
            BusinessEntity contract = ExactOnlineJobs.Lookup(CreateHost());

            Assert.Empty(contract.Errors);
            Assert.Equal("Alpha Trading", contract.Property("AccountCode").LookUpValue);
        }

        [Fact]
        public void Lookup_RefusesATokenWithoutAuthorizationProfile()
        {
            Host host = CreateHost();
            // Blanking the domain's authorization profile makes the lookup throw rather than
            // record an error.
            host.Solution.Domains.OData.Find(p => p.Identifier == ExactOnlineJobs.Identifier).AuthorizationProfileId = "";

            Assert.Throws<OutgoingAuthorizationProblemException>(() => ExactOnlineJobs.Lookup(host));
        }

        [Fact]
        public void Lookup_RefusesAnEndpointWithoutGetInTheCatalogue()
        {
            // Replaces the static catalogue with one where crm/Accounts allows only POST, so a
            // read of it throws.
            ExactOnlineCatalog.Current = new ExactOnlineCatalog { Endpoints = { new ExactOnlineEndpoint { Name = "crm/Accounts", Methods = { "POST" } } } };
            try
            {
                Assert.Throws<InvalidOperationException>(() => ExactOnlineJobs.Lookup(CreateHost()));
            }
            finally
            {
                // Reset in finally because the static catalogue outlives the test and every other
                // test expects it to be null.
                ExactOnlineCatalog.Current = null;
            }
        }

        [Fact]
        public void DomainCompletion_SavesTheOnlyDivision()
        {
            Host host = CreateHost();
            // A fresh temporary root per run holding Xml/SilverApplication.xml with an Exact
            // domain that has no division yet.
            string rootDirectory = Path.Combine(Path.GetTempPath(), "silver-test-" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(rootDirectory, "Xml", "SilverApplication.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<SilverApplication><Solutions><Solution name=\"Example\"><Domains><ExactOnlineDomains>"
                + "<ExactOnline identifier=\"Exact\" /></ExactOnlineDomains></Domains></Solution></Solutions></SilverApplication>");

            // Completion is run against this root, so Save writes to the file created above.
            DomainCompletion completion = ExactOnlineJobs.CompleteDomain(host, rootDirectory);

            Assert.True(completion.Save());
            Assert.Empty(completion.Errors);
            XmlDocument document = new XmlDocument();
            document.Load(file);
            // The saved division is the code of the only division the service serves.
            Assert.Equal("1001", document.SelectSingleNode("//ExactOnline/@division").Value);
        }

        // A domain that fails does not stop the next one.
        [Fact]
        public void DomainCompletion_ABrokenDomainDoesNotStopTheNext()
        {
            Host host = CreateHost();
            // A domain with an empty BaseURL, added before the working one, so it fails first.
            host.Solution.Domains.OData.Add(new SilverSolutionDomainOData { Identifier = "Broken", ODataType = "ExactOnline", BaseURL = "", AuthorizationProfileId = "example-profile" });
            // One user access token for each domain, in the order they are processed.
            List<SilverUserAccessToken> tokens = new List<SilverUserAccessToken> { host.GetUserAccessToken("OData", "Broken"), host.GetUserAccessToken("OData", ExactOnlineJobs.Identifier) };
            DomainCompletion completion = new DomainCompletion("", tokens, host.Solution, host);

            // Broken fails and Exact is still completed after it.
            completion.Execute(new List<string> { "Broken", ExactOnlineJobs.Identifier });

            Assert.Equal(new[] { ExactOnlineJobs.Identifier }, completion.CompletedDomainIdentifiers);
        }

        // Of several divisions none is taken: the domain is not completed, and Save still succeeds.
        [Fact]
        public void DomainCompletion_TakesNoneOfSeveralDivisions()
        {
            // Builds a private root and data copy so the second division does not reach the shared
            // service.
            string rootDirectory = Path.Combine(Path.GetTempPath(), "silver-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(rootDirectory, "Xml"));
            File.WriteAllText(Path.Combine(rootDirectory, "Xml", "SilverApplication.xml"), "<SilverApplication><Solutions><Solution name=\"Example\"><Domains><ExactOnlineDomains>"
                + "<ExactOnline identifier=\"Exact\" /></ExactOnlineDomains></Domains></Solution></Solutions></SilverApplication>");
            JObject data = JObject.Parse(File.ReadAllText(dataFile));
            ((JArray)data["api/v1/1001/system/Divisions"]["rows"]).Add(new JObject { ["Code"] = 1002, ["Hid"] = 2, ["Description"] = "Example Services", ["CustomerName"] = "Example" });
            File.WriteAllText(Path.Combine(rootDirectory, "exactonline.json"), data.ToString());
            // A service of its own over the modified copy, disposed when the block ends.
            using (ODataService service = new ODataService(Path.Combine(rootDirectory, "exactonline.json")))
            {
                service.Start(0);
                Host host = TestHost.Create(new Dictionary<string, string> { { "exactonline", service.BaseAddress } });
                ExactOnlineJobs.AddDomain(host, service.BaseAddress);

                DomainCompletion completion = ExactOnlineJobs.CompleteDomain(host, rootDirectory);

                // With two divisions none is chosen; there is one error and Save still returns
                // true.
                Assert.Empty(completion.CompletedDomainIdentifiers);
                Assert.Equal("Can not determine division for ExactOnline domain Exact", Assert.Single(completion.Errors).Message);
                Assert.True(completion.Save());
            }
        }
    }
}
