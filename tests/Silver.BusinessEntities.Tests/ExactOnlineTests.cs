using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Example;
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
        public readonly ODataService Service;

        public ExactOnlineService()
        {
            string directory = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(directory, "examples", "Example", "Data", "exactonline.json")))
            {
                directory = Path.GetDirectoryName(directory);
            }
            Service = new ODataService(Path.Combine(directory, "examples", "Example", "Data", "exactonline.json"));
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

        public ExactOnlineTests(ExactOnlineService service)
        {
            root = service.Service.BaseAddress;
        }

        private Host CreateHost()
        {
            Host host = TestHost.Create(new Dictionary<string, string> { { "exactonline", root } });
            ExactOnlineJobs.AddDomain(host, root);
            return host;
        }

        [Fact]
        public void Lookup_ReadsTheAccountNameFromExactOnline()
        {
            BusinessEntity contract = ExactOnlineJobs.Lookup(CreateHost());

            Assert.Empty(contract.Errors);
            Assert.Equal("Alpha Trading", contract.Property("AccountCode").LookUpValue);
        }

        [Fact]
        public void Lookup_RefusesATokenWithoutAuthorizationProfile()
        {
            Host host = CreateHost();
            host.Solution.Domains.OData.Find(p => p.Identifier == ExactOnlineJobs.Identifier).AuthorizationProfileId = "";

            Assert.Throws<OutgoingAuthorizationProblemException>(() => ExactOnlineJobs.Lookup(host));
        }

        [Fact]
        public void Lookup_RefusesAnEndpointWithoutGetInTheCatalogue()
        {
            ExactOnlineCatalog.Current = new ExactOnlineCatalog { Endpoints = { new ExactOnlineEndpoint { Name = "crm/Accounts", Methods = { "POST" } } } };
            try
            {
                Assert.Throws<InvalidOperationException>(() => ExactOnlineJobs.Lookup(CreateHost()));
            }
            finally
            {
                ExactOnlineCatalog.Current = null;
            }
        }

        [Fact]
        public void DomainCompletion_SavesTheOnlyDivision()
        {
            Host host = CreateHost();
            string rootDirectory = Path.Combine(Path.GetTempPath(), "silver-test-" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(rootDirectory, "Xml", "SilverApplication.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<SilverApplication><Solutions><Solution name=\"Example\"><Domains><ExactOnlineDomains>"
                + "<ExactOnline identifier=\"Exact\" /></ExactOnlineDomains></Domains></Solution></Solutions></SilverApplication>");

            DomainCompletion completion = ExactOnlineJobs.CompleteDomain(host, rootDirectory);

            Assert.True(completion.Save());
            Assert.Empty(completion.Errors);
            XmlDocument document = new XmlDocument();
            document.Load(file);
            Assert.Equal("1001", document.SelectSingleNode("//ExactOnline/@division").Value);
        }
    }
}
