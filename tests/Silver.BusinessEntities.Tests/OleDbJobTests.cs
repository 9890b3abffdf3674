/*
 * Tests the OleDB business object through a fresh TestHost for each test, adding rows with
 * OleDbJobs and reading them back with host.Fetch. They cover lookup values on fetched records,
 * generated GUID keys, a Secret column kept encrypted in the table, update, delete after a
 * permission check, counting by a search value, name uniqueness on create and update, and that
 * failed reads are not cached. They also show that a missing key is reported as a "Record not
 * found" error.
 */
using System;
using System.Data.OleDb;
using System.IO;
using Example;
using Silver.Cache;
using Xunit;

namespace Silver.BusinessEntities.Tests
{
    public class OleDbJobTests
    {
        [Fact]
        public void Fetch_ReadsTheRecordWithItsLookupValue()
        {
            Host host = TestHost.Create();
            // The Country row is added first so that the customer's CountryCode lookup can find
            // Netherlands.
            OleDbJobs.Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            BusinessEntity customer = OleDbJobs.Add(host, "Customer", "Name", "Alpha", "CountryCode", "NL");

            BusinessEntity fetched = host.Fetch("Customer", customer.KeyProperty.ValueToString);

            Assert.Empty(fetched.Errors);
            Assert.Equal("Alpha", fetched.Property("Name").ValueToString);
            Assert.Equal("Netherlands", fetched.Property("CountryCode").Base.LookUpValue);
            // Given a key, the constructor loads the record's values itself, without a separate
            // Fetch.
            BusinessEntity constructed = new BusinessEntity(customer.KeyProperty.ValueToString, host.Entity("Customer"), host.BusinessObjects);
            Assert.Equal("Alpha", constructed.Property("Name").ValueToString);
            ((BusinessEntityProperties)constructed.Properties.Clone()).Clear();
            // Clearing a clone leaves the entity's own values in place.
            Assert.Equal("Alpha", constructed.Property("Name").ValueToString);
        }

        [Fact]
        public void Create_MakesAGuidKeyAndStoresTheEncryptedFieldEncrypted()
        {
            Host host = TestHost.Create();
            BusinessEntity customer = OleDbJobs.Add(host, "Customer", "Name", "Alpha", "Secret", "s3cret");
            string key = customer.KeyProperty.ValueToString;

            // RawColumn reads the column straight from the table without decryption, and the
            // assertions check only that the text is not empty and does not contain the plain
            // value.
            string stored = OleDbJobs.RawColumn(host, "Customer", "Secret", "ID", key);
            BusinessEntity fetched = host.Fetch("Customer", key);

            Assert.NotEqual(Guid.Empty, Guid.Parse(key));
            Assert.NotEmpty(stored);
            Assert.DoesNotContain("s3cret", stored);
            Assert.Empty(fetched.Errors);
            Assert.Equal("s3cret", fetched.Property("Secret").ValueToString);
        }

        [Fact]
        public void Update_WritesTheChangedValues()
        {
            Host host = TestHost.Create();
            // Add takes property names and values in pairs after the entity name.
            string key = OleDbJobs.Add(host, "Customer", "Name", "Alpha", "Balance", 100, "Secret", "s3cret").KeyProperty.ValueToString;
            BusinessEntity fetched = host.Fetch("Customer", key);
            fetched.Property("Name").Value = "Alpha Ltd";
            fetched.Property("Balance").Value = 250;

            Assert.True(OleDbJobs.Save(host, fetched));
            BusinessEntity updated = host.Fetch("Customer", key);

            Assert.Empty(updated.Errors);
            Assert.Equal("Alpha Ltd", updated.Property("Name").ValueToString);
            Assert.Equal("250", updated.Property("Balance").ValueToString);
            // Secret was not changed, and after the update it still reads back decrypted.
            Assert.Equal("s3cret", updated.Property("Secret").ValueToString);
        }

        [Fact]
        public void Delete_RemovesTheRow()
        {
            Host host = TestHost.Create();
            OleDbJobs.Add(host, "Country", "Code", "BE", "Name", "Belgium");
            BusinessEntity belgium = host.Fetch("Country", "BE");

            Assert.True(belgium.DeletePermission());
            Assert.True(host.BusinessObject(belgium.BaseEntities[0]).Delete(belgium.BaseEntities[0]));

            // The error names the entity and the key in the form [Country pk:BE].
            Assert.Contains(host.Fetch("Country", "BE").Errors, p => p.Message.Contains("Record not found [Country pk:BE]"));
        }

        [Fact]
        public void Count_CountsTheRowsWithTheSearchValue()
        {
            Host host = TestHost.Create();
            OleDbJobs.Add(host, "Customer", "Name", "Alpha", "CountryCode", "NL");
            OleDbJobs.Add(host, "Customer", "Name", "Beta", "CountryCode", "NL");
            OleDbJobs.Add(host, "Customer", "Name", "Gamma", "CountryCode", "BE");
            // Only CountryCode is set on the search entity, so two of the three customers match
            // NL.
            BusinessEntity search = host.NewEntity("Customer").MakeSearchEntity();
            search.Property("CountryCode").Value = "NL";

            Assert.Equal(2, host.BusinessObject(search.BaseEntities[0]).Count(search.BaseEntities[0]));
        }

        /// <summary>
        /// Beta may keep its own name on update but cannot take Alpha's, and a create is refused
        /// only for a name that is already used.
        /// </summary>
        [Theory]
        [InlineData("Alpha", "create", false)]
        [InlineData("Gamma", "create", true)]
        [InlineData("Beta", "update", true)]
        [InlineData("Alpha", "update", false)]
        public void Validate_RefusesANameThatAnotherRecordHas(string name, string crudMethod, bool expected)
        {
            Host host = TestHost.Create();
            OleDbJobs.Add(host, "Customer", "Name", "Alpha");
            BusinessEntity beta = host.Fetch("Customer", OleDbJobs.Add(host, "Customer", "Name", "Beta").KeyProperty.ValueToString);
            beta.Property("Name").Value = name;

            Assert.Equal(expected, OleDbJobs.Validate(host, beta, "Name", crudMethod));
        }

        // A read that failed (the database cannot be opened, then the query fails) is not cached.
        [Fact]
        public void Fetch_WithACacheReadsAgainAfterAFailedRead()
        {
            Host host = TestHost.Create();
            OleDbJobs.Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            int index = host.BusinessObjects.FindIndex(p => p.Configuration.Domain == "OleDB");
            host.BusinessObjects[index] = new SilverOleDBBusinessObject(host.BusinessObjects[index].Configuration, new SilverDataObjectCacheController(), host);
            // The connection is used only to find the database file path and to rename the table.
            OleDbConnection connection = new OleDbConnection(host.Solution.Domains.OleDB[0].ConnectionString);
            string database = connection.DataSource;
            void RenameTable(string from, string to)
            {
                connection.Open();
                new OleDbCommand("ALTER TABLE " + from + " RENAME TO " + to, connection).ExecuteNonQuery();
                connection.Close();
            }

            // Moving the file away makes opening fail, and renaming the table then makes the query
            // fail. Each restore is followed by a successful read, which shows that neither
            // failure was cached.
            File.Move(database, database + ".away");
            Assert.NotEmpty(host.Fetch("Country", "NL").Errors);
            File.Move(database + ".away", database);
            RenameTable("Country", "Land");
            Assert.NotEmpty(host.Fetch("Country", "NL").Errors);
            RenameTable("Land", "Country");

            BusinessEntity country = host.Fetch("Country", "NL");
            Assert.Empty(country.Errors);
            Assert.Equal("Netherlands", country.Property("Name").ValueToString);
        }

        [Fact]
        public void Fetch_OfAnAbsentKeyReportsRecordNotFound()
        {
            Host host = TestHost.Create();
            // A new random GUID, which no row in the table has.
            string key = Guid.NewGuid().ToString();

            BusinessEntity missing = host.Fetch("Customer", key);

            Assert.Contains(missing.Errors, p => p.Message.Contains("Record not found [Customer pk:" + key + "]"));
        }
    }
}
