/*
 * Runs an EntityServer over the example's entityserver.json for the whole test class:
 * EntityServerFixture starts it once, xUnit hands it to EntityServerTests through IClassFixture,
 * and NewHost passes its BaseAddress to TestHost.Create as the "entityserver" setting. Each test
 * then adds, fetches, updates or lists Supplier, Contact or Customer records through a host built
 * that way. Keys are new Guids, so records left on the shared server by other tests do not match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Example;
using Silver.Stubs.Services;
using Xunit;

namespace Silver.BusinessEntities.Tests
{
    /// <summary>
    /// The Entity Server stand-in with the example's data, for the tests of one class.
    /// </summary>
    public sealed class EntityServerFixture : IDisposable
    {
        /// <summary>
        /// The server shared by every test of the class; disposed by Dispose once the class is
        /// done.
        /// </summary>
        public EntityServer Server;

        public EntityServerFixture()
        {
            // Walks up from the test binaries' folder until
            // examples/Example/Data/entityserver.json exists beneath it.
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "examples", "Example", "Data", "entityserver.json")))
            {
                // TrimEnd drops a trailing separator, because GetDirectoryName of "a/b/" returns
                // "a/b" and the walk would not move up.
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            Server = new EntityServer(Path.Combine(folder, "examples", "Example", "Data", "entityserver.json"));
            // The address the server ends up on is read later from BaseAddress.
            Server.Start(0);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class EntityServerTests : IClassFixture<EntityServerFixture>
    {
        private readonly EntityServerFixture fixture;

        public EntityServerTests(EntityServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private Host NewHost()
        {
            // Every host built here talks to the one server started by the fixture.
            return TestHost.Create(new Dictionary<string, string> { { "entityserver", fixture.Server.BaseAddress } });
        }

        [Theory]
        [InlineData("Supplier", "Code", "Suppliers")]
        [InlineData("Contact", "ID", "Contacts")]
        public void AddFetchUpdateAndList_GoThroughTheEntityServer(string entityName, string keyName, string listName)
        {
            Host host = NewHost();
            string key = Guid.NewGuid().ToString();
            // The city contains the unique key, so the list searched by City can match only this
            // record.
            string city = "City " + key;
            OleDbJobs.Add(host, entityName, keyName, key, "Name", "Before", "City", city);

            BusinessEntity fetched = host.Fetch(entityName, key);
            Assert.Empty(fetched.Errors);
            Assert.Equal("Before", fetched.Property("Name").ValueToString);

            // Update goes through the server, and the fresh fetch after it must see "After".
            Assert.True(EntityServerJobs.Update(host, fetched, "Name", "After"));
            Assert.Equal("After", host.Fetch(entityName, key).Property("Name").ValueToString);

            SilverBusinessEntityList list = EntityServerJobs.List(host, listName, "City", city);
            Assert.Empty(list.Errors);
            // Exactly one row, carrying the key under the entity's own key property name.
            SilverBusinessEntity item = Assert.Single(list);
            Assert.Equal(key, item.Data.Properties.Find(p => p.Name == keyName).ValueToString);
            Assert.Equal("After", item.Data.Properties.Find(p => p.Name == "Name").ValueToString);
        }

        // The data type "DateTime" is read as a date, as it is written, so the fetched supplier updates.
        [Fact]
        public void FetchAndUpdate_ReadADateWhoseDataTypeHasCapitals()
        {
            Host host = NewHost();
            // The mapping's data type is changed to "DateTime" with capitals before any record is
            // added or read.
            host.BaseEntities.Find(p => p.Name == "Supplier").PropertyMappings.Find(p => p.BaseEntityPropertyName == "ContractDate").DataType = "DateTime";
            string key = Guid.NewGuid().ToString();
            OleDbJobs.Add(host, "Supplier", "Code", key, "Name", "Zenith Tools", "ContractDate", new DateTime(2026, 1, 2, 3, 4, 5));

            BusinessEntity fetched = host.Fetch("Supplier", key);

            // The raw base value is a DateTime, not a string, which lets the update of Rating
            // succeed.
            Assert.IsType<DateTime>(fetched.Property("ContractDate").Base.Value);
            Assert.True(EntityServerJobs.Update(host, fetched, "Rating", 2));
        }

        [Fact]
        public void Fetch_WithAnOleDBConnectionString_ReadsTheDatabaseDirectly()
        {
            Host host = NewHost();
            BusinessEntity customer = OleDbJobs.Add(host, "Customer", "Name", "Beta", "Email", "beta@example.org", "Balance", 250);

            // The Entity Server has no CustomerRecord: only the database can answer.
            BusinessEntity record = host.Fetch("CustomerRecord", customer.KeyProperty.ValueToString);

            Assert.Empty(record.Errors);
            Assert.Equal("Beta", record.Property("Name").ValueToString);
            // The numeric balance 250 comes back as the string "250".
            Assert.Equal("250", record.Property("Balance").ValueToString);
        }

        [Theory]
        [InlineData("Supplier")]
        [InlineData("Contact")]
        public void Fetch_ReportsTheErrorTheServerAnswers(string entityName)
        {
            Host host = NewHost();

            // The new Guid was never added, so the server answers that there is no such record and
            // the error text passes through.
            BusinessEntity fetched = host.Fetch(entityName, Guid.NewGuid().ToString());

            Assert.Contains(fetched.Errors, e => e.Message.Contains("No record of " + entityName));
        }
    }
}
