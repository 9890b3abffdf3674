/*
 * Covers list paging and ordering, search entities, DataTable export and the DataFetchStrategy
 * that decides how a list reads its base entities. HostWithCustomers creates the tables and six
 * customers, and ListJobs.Page searches one property, then returns one page, whose rows
 * ListJobs.Names formats as "Name Balance". The strategy tests change base-entity mappings,
 * domains or list names in place before building a strategy, and check its errors and the base
 * entities it joins.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Example;
using Silver.Configuration;
using Xunit;

namespace Silver.BusinessEntities.Tests
{
    public class ListTests
    {
        /// <summary>
        /// A host with six customers: five in NL (Alpha 100, Bravo 300, Delta 50, Echo 400, Foxtrot 250) and Charlie in BE.
        /// </summary>
        private static Host HostWithCustomers()
        {
            // Tables are created before any rows are added.
            Host host = TestHost.Create();
            ListJobs.CreateTables(host);
            OleDbJobs.Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            // Inserted out of name and balance order, so the order a list returns comes from the
            // list and not from insertion.
            foreach (object[] customer in new[] { new object[] { "Echo", "NL", 400 }, new object[] { "Alpha", "NL", 100 }, new object[] { "Charlie", "BE", 200 },
                new object[] { "Foxtrot", "NL", 250 }, new object[] { "Bravo", "NL", 300 }, new object[] { "Delta", "NL", 50 } })
            {
                OleDbJobs.Add(host, "Customer", "Name", customer[0], "CountryCode", customer[1], "Balance", customer[2]);
            }
            return host;
        }

        // Customers: ordered by its Name order field, MaxPages 2 caps the page count; CustomersByBalance: the list's order append.
        [Theory]
        [InlineData("Customers", "Delta 50, Echo 400", 2)]
        [InlineData("CustomersByBalance", "Foxtrot 250, Alpha 100", 3)]
        public void Page_SearchesOrdersAndReturnsTheSecondPage(string listName, string rows, int pageCount)
        {
            Host host = HostWithCustomers();

            // Searches CountryCode EQ NL (five customers) and asks for page 2 of size 2.
            SilverBusinessEntityList list = ListJobs.Page(host, listName, "CountryCode", "EQ", "NL", 2, 2);

            Assert.Empty(list.Errors);
            // By Name the NL customers are Alpha, Bravo, Delta, Echo, Foxtrot, so page 2 is Delta
            // and Echo; by balance descending it is Foxtrot 250 and Alpha 100.
            Assert.Equal(rows, ListJobs.Names(list));
            Assert.Equal(5, list.Base.SelectCount);
            Assert.Equal(2, list.Base.PageIndex);
            // Five rows at two per page make 3 pages, and Customers reports 2 because of its
            // MaxPages.
            Assert.Equal(pageCount, list.Base.PageCount);
            Assert.Equal(2, list.Base.PageSize);
            // The country code of each row is resolved through the lookup to the country name.
            Assert.Equal("Netherlands", list[0].Data.Property("CountryCode").LookUpValue);
        }

        // The caller's choice of columns: the list columns left out of it get no cell.
        [Fact]
        public void DataTable_FillsTheColumnsTheCallerChose()
        {
            // The same page as above: Delta, then Echo.
            SilverBusinessEntityList list = ListJobs.Page(HostWithCustomers(), "Customers", "CountryCode", "EQ", "NL", 2, 2);
            // Only Customer.Name is chosen; its column is named CustomerName, base entity and
            // property joined.
            list.ListColumnFields = new List<string> { "Customer.Name" };

            DataTable table = list.DataTable();

            Assert.Empty(list.Errors);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Echo", table.Rows[1]["CustomerName"]);
            Assert.False(table.Columns.Contains("CustomerBalance"));
        }

        // The next page of the same list hands its function each query-extension parameter once.
        [Fact]
        public void GetEntities_AgainTakesEachQueryExtensionParameterOnce()
        {
            Host host = TestHost.Create();
            // No customers are added: the test only counts the list's query parameters.
            SilverBusinessEntityList list = host.NewList("CustomersByBalance");
            list.Configuration.Domains.OleDB.QueryExtensions.Parameters = new List<Silver.Configuration.OleDB.BusinessEntityListQueryExtensionParameter>
            {
                new Silver.Configuration.OleDB.BusinessEntityListQueryExtensionParameter { PropertyName = "CountryCode" }
            };
            SilverBusinessEntity search = host.NewSearchEntity(list.Configuration);

            // Two calls on the same list and search entity, the first range and then the next.
            list.GetEntities(search, host.BusinessObjects, 0, 2);
            list.GetEntities(search, host.BusinessObjects, 2, 2);

            // After the second call there is still one parameter, not one per call.
            Assert.Single(list.Base.Parameters);
        }

        [Fact]
        public void Page_BeyondMaxPagesReturnsNothing()
        {
            Host host = HostWithCustomers();

            // Page 3 lies beyond the two pages Customers allows.
            SilverBusinessEntityList list = ListJobs.Page(host, "Customers", "CountryCode", "EQ", "NL", 3, 2);

            Assert.Empty(list.Errors);
            // Both the list and its Base are empty, with no error.
            Assert.Empty(list);
            Assert.Empty(list.Base);
        }

        [Theory]
        [InlineData("Customers", "Name", "ASC")]
        [InlineData("CustomersByBalance", "Balance", "DESC")]
        public void MakeSearchEntity_ClearsValuesAndOrdersOnTheListsOrderField(string listName, string orderProperty, string direction)
        {
            Host host = TestHost.Create();
            // A saved customer, so the search entity starts out filled with values.
            BusinessEntity customer = OleDbJobs.Add(host, "Customer", "Name", "Alpha", "CountryCode", "NL", "Balance", 100, "Active", true);
            SilverBusinessEntityListConfiguration configuration = host.Lists.Find(p => p.Name == listName);
            SilverBusinessEntity entity = new SilverBusinessEntity(configuration.EntityConfiguration);
            entity.Data = host.Fetch("Customer", customer.KeyProperty.ValueToString);
            // An operator set before the call, which MakeSearchEntity must clear.
            entity.Data.Property("Name").SearchOperator = "EQ";

            entity.MakeSearchEntity(configuration);

            // Every property loses its value and operator, and only the list's order field stays
            // active.
            foreach (BusinessEntityProperty property in entity.Data.Properties)
            {
                Assert.Null(property.Value);
                Assert.Equal("", property.SearchOperator);
                Assert.Equal(property.Name == orderProperty, property.RuntimeOrderFieldActive);
            }
            // Customers orders by Name ascending, CustomersByBalance by Balance descending.
            Assert.Equal(direction, entity.Data.Property(orderProperty).RuntimeOrderDirectionString);
        }

        [Fact]
        public void PrepareDefaultSearchValues_EvaluatesConstantAndSessionValues()
        {
            Host host = TestHost.Create();
            // The session value is set before the search entity is made, so the default can read
            // it.
            host.SetSessionProperty("UserHID", "42");
            SilverBusinessEntity search = host.NewSearchEntity(host.Lists.Find(p => p.Name == "CustomerNotes"));

            search.Data.PrepareDefaultSearchValues();

            Assert.Empty(search.Data.Errors);
            // CountryCode's default is a constant, Author's comes from the session's UserHID.
            Assert.Equal("NL", search.Data.Property("CountryCode").DefaultSearchValue);
            Assert.Equal("42", search.Data.Property("Author").DefaultSearchValue);
        }

        [Fact]
        public void FetchStrategy_JoinsTheSynchedBaseEntityOnTheSameDatabase()
        {
            Host host = TestHost.Create();

            // Built through the static factory with the solution name and the CustomerNotes list.
            DataFetchStrategy strategy = DataFetchStrategy.GetDataFetchStrategy(host.Solution.Name, host.Lists.Find(p => p.Name == "CustomerNotes"));

            Assert.Empty(strategy.Errors);
            // Customer and CustomerNote are both read by the one strategy, on a single OleDB
            // domain.
            Assert.Equal(new List<string> { "Customer", "CustomerNote" }, strategy.DataFetchStrategyComponents.BaseEntityMappings.ConvertAll(p => p.Name));
            SilverOleDBProperties database = Assert.IsType<SilverOleDBProperties>(Assert.Single(strategy.DataFetchStrategyComponents.DomainProperties));
            Assert.Equal("MSSQLSERVER", database.OleDBType);
            // The domain is an MSSQLSERVER database on the local machine.
            Assert.Equal(Environment.MachineName, database.ServerName);
        }

        [Fact]
        public void SynchedEntity_FetchAndListReadBothBaseEntities()
        {
            Host host = HostWithCustomers();
            // Adds the customer Hotel together with its note "call back" by author "7".
            BusinessEntity added = ListJobs.AddWithNote(host, "Hotel", "NL", 700, "call back", "7");

            BusinessEntity fetched = host.Fetch("CustomerWithNote", added.KeyProperty.ValueToString);
            // Searches the list on the note's Author, a property of the synched base entity.
            SilverBusinessEntityList list = ListJobs.Page(host, "CustomerNotes", "Author", "EQ", "7", 1, 10);

            Assert.Empty(fetched.Errors);
            Assert.Equal("Hotel", fetched.Property("Name").ValueToString);
            Assert.Equal("call back", fetched.Property("Note").ValueToString);
            Assert.Empty(list.Errors);
            // Only Hotel's note has author 7, so one row is selected.
            Assert.Equal(1, list.Base.SelectCount);
            Assert.Equal("call back", Assert.Single(list).Data.Property("Note").ValueToString);
        }

        // The note table on a database that cannot be joined (credentials in its connection string): a searchable
        // note stops the list with the strategy's error; otherwise the list reads the customers alone and each row's
        // fetch still reads its note.
        [Theory]
        [InlineData(true, "DataFetchStrategy.Evaluate: Synched Base-entity CustomerNote has search properties", 0)]
        [InlineData(false, null, 1)]
        public void FetchStrategy_SynchedBaseEntityOnAnotherDatabase(bool searchable, string error, int rows)
        {
            Host host = HostWithCustomers();
            ListJobs.AddWithNote(host, "Hotel", "NL", 700, "call back", "7");
            // The new domain copies the main one but adds a user id, so its connection string
            // differs from the main one.
            SilverSolutionDomainOleDB main = host.Solution.Domains.OleDB[0];
            string identifier = "NotesDb" + Guid.NewGuid().ToString("N");
            host.Solution.Domains.OleDB.Add(new SilverSolutionDomainOleDB { Identifier = identifier, OleDBType = main.OleDBType, ConnectionString = main.ConnectionString + ";User Id=notes" });
            // Moves CustomerNote onto that other database.
            host.BaseEntities.Find(p => p.Name == "CustomerNote").Domains.OleDB.OleDBIdentifier = identifier;
            // Whether Author is a search field decides if the list can run at all.
            host.Entity("CustomerWithNote").PropertyMappings.Find(p => p.PropertyName == "Author").Search.SearchField = searchable;
            // A list name of its own: strategies are cached per list name.
            host.Lists.Find(p => p.Name == "CustomerNotes").Name = identifier;

            // Searches Name EQ Hotel under the renamed list, so this configuration gets its own
            // strategy.
            SilverBusinessEntityList list = ListJobs.Page(host, identifier, "Name", "EQ", "Hotel", 1, 10);

            // No errors when Author is not searchable, otherwise exactly the strategy's error.
            Assert.Equal(error == null ? new string[0] : new[] { error }, list.Errors.ConvertAll(p => p.Message));
            Assert.Equal(rows, list.Count);
            if (rows > 0)
            {
                // The note did not come from the list query, so it was read by the row's own
                // fetch.
                Assert.Equal("call back", list[0].Data.Property("Note").ValueToString);
            }
        }

        [Fact]
        public void FetchStrategy_ReportsAForeignKeyThatNamesNoMasterProperty()
        {
            Host host = TestHost.Create();
            // Points the foreign key at CustomerNumber, which is no property of the master.
            host.Entity("CustomerWithNote").PropertyMappings.Find(p => p.PropertyName == "CustomerID").SynchMasterPropertyName = "CustomerNumber";
            // Constructed directly and evaluated below, so the changed mapping is what gets
            // evaluated.
            DataFetchStrategy strategy = new DataFetchStrategy(host.Lists.Find(p => p.Name == "CustomerNotes"));

            Assert.False(strategy.EvaluateStrategy());
            Assert.Equal("DataFetchStrategy.Evaluate: Foreign key properties can not be resolved", Assert.Single(strategy.Errors).Message);
            // Only Customer remains among the mappings; CustomerNote was not joined.
            Assert.Equal(new List<string> { "Customer" }, strategy.DataFetchStrategyComponents.BaseEntityMappings.ConvertAll(p => p.Name));
        }

        [Fact]
        public void FetchStrategy_ReportsAMainDatabaseMissingFromTheSolution()
        {
            Host host = TestHost.Create();
            // An identifier the solution has no OleDB domain for.
            host.BaseEntities.Find(p => p.Name == "Customer").Domains.OleDB.OleDBIdentifier = "Missing";
            DataFetchStrategy strategy = new DataFetchStrategy(host.Lists.Find(p => p.Name == "CustomerNotes"));

            Assert.False(strategy.EvaluateStrategy());
            // Evaluation fails with one error naming the missing identifier.
            Assert.Equal("DataFetchStrategy.GetDomainProperties: Can not find OleDB-identifier configuration for [Missing]", Assert.Single(strategy.Errors).Message);
        }
    }
}
