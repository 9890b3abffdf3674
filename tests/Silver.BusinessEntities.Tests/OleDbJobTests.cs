using System;
using Example;
using Xunit;

namespace Silver.BusinessEntities.Tests
{
    public class OleDbJobTests
    {
        [Fact]
        public void Fetch_ReadsTheRecordWithItsLookupValue()
        {
            Host host = TestHost.Create();
            OleDbJobs.Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            BusinessEntity customer = OleDbJobs.Add(host, "Customer", "Name", "Alpha", "CountryCode", "NL");

            BusinessEntity fetched = host.Fetch("Customer", customer.KeyProperty.ValueToString);

            Assert.Empty(fetched.Errors);
            Assert.Equal("Alpha", fetched.Property("Name").ValueToString);
            Assert.Equal("Netherlands", fetched.Property("CountryCode").Base.LookUpValue);
        }
    }
}
