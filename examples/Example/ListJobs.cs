/*
 * Fills the example database with two countries and five customers, then reads them back through
 * configured lists: the same NL search paged on two lists, a page past the end, the default search
 * values and fetch strategy of CustomerNotes, and an entity spread over Customer and CustomerNote.
 * Page turns a one-based page number into the start row that GetEntities takes. Every list and
 * search entity comes from the host, so they share its business objects and session. AddWithNote
 * writes one row per base entity in mapping order, and that order is what lets the note take the
 * customer's key.
 */
using System;
using System.Collections.Generic;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Example
{
    /// <summary>
    /// The list jobs: a searched, ordered second page of customers, default search values, and the fetch
    /// strategy and fetch of an entity made of two synched base entities (Customer and CustomerNote).
    /// </summary>
    public static class ListJobs
    {
        /// <summary>
        /// Makes the CustomerNote table that the synched base entity writes to. Its CustomerID
        /// primary key holds the customer's key, so there can be at most one note per customer.
        /// Errors from the create are printed and do not stop the run.
        /// </summary>
        public static void CreateTables(Host host)
        {
            SilverOleDBController controller = new SilverOleDBController();
            controller.CreateTable("CustomerNote", "[CustomerID] uniqueidentifier PRIMARY KEY, [Note] nvarchar(200), [Author] nvarchar(20)", host.Solution.Domains.OleDB[0].ConnectionString);
            Program.PrintErrors("tables", controller.Errors);
        }

        public static void Run(Host host)
        {
            // The table and the rows must exist before any list or fetch below reads them.
            CreateTables(host);
            AddCustomers(host);

            foreach (string listName in new[] { "Customers", "CustomersByBalance" })
            {
                // Page 2 of size 2 starts at row (2 - 1) * 2 = 2, so each list skips its first two
                // NL matches. Both lists get the same call, so any difference in the printed names
                // comes from the list configurations.
                SilverBusinessEntityList list = Page(host, listName, "CountryCode", "EQ", "NL", 2, 2);
                Program.PrintErrors("list", list.Errors);
                // Reads list[0], so each page must hold at least one row.
                Program.Print("list", listName + " CountryCode EQ NL, page " + list.Base.PageIndex + " of " + list.Base.PageCount
                    + " (size " + list.Base.PageSize + ", " + list.Base.SelectCount + " found): " + Names(list)
                    + ", country " + list[0].Data.Property("CountryCode").LookUpValue);
            }
            // Page 3 of size 2 starts at row 4. The row count is printed next to the list's
            // MaxPages to show what GetEntities returns past that limit.
            SilverBusinessEntityList beyond = Page(host, "Customers", "CountryCode", "EQ", "NL", 3, 2);
            Program.Print("list", "Customers page 3 beyond MaxPages " + host.Lists.Find(p => p.Name == "Customers").MaxPages + ": " + beyond.Count + " rows");

            SilverBusinessEntity search = host.NewSearchEntity(host.Lists.Find(p => p.Name == "CustomerNotes"));
            // Fills each property's DefaultSearchValue from the configuration before the lines
            // below read it.
            search.Data.PrepareDefaultSearchValues();
            Program.Print("search", "CustomerNotes defaults: CountryCode " + search.Data.Property("CountryCode").DefaultSearchValue
                + ", Author " + search.Data.Property("Author").DefaultSearchValue);

            DataFetchStrategy strategy = DataFetchStrategy.GetDataFetchStrategy(host.Solution.Name, host.Lists.Find(p => p.Name == "CustomerNotes"));
            Program.PrintErrors("strategy", strategy.Errors);
            // The cast assumes the first domain property of the strategy is an OleDB one.
            SilverOleDBProperties database = (SilverOleDBProperties)strategy.DataFetchStrategyComponents.DomainProperties[0];
            Program.Print("strategy", "CustomerNotes: " + string.Join(" + ", strategy.DataFetchStrategyComponents.BaseEntityMappings.ConvertAll(p => p.Name))
                + " from " + strategy.DataFetchStrategyComponents.DomainProperties.Count + " database (" + database.OleDBType + " " + database.DatabaseName + ")");

            // Author "1" is the value that the CustomerNotes page below searches on.
            BusinessEntity withNote = AddWithNote(host, "Hotel", "NL", 700, "call back", "1");
            // Fetched by the customer's key, which AddWithNote also wrote into the note's
            // CustomerID, so Name and Note come back in one entity.
            BusinessEntity fetched = host.Fetch("CustomerWithNote", withNote.KeyProperty.ValueToString);
            Program.PrintErrors("synched", fetched.Errors);
            Program.Print("synched", "CustomerWithNote: " + fetched.Property("Name").ValueToString + " (Customer), note " + fetched.Property("Note").ValueToString
                + " by " + fetched.Property("Author").ValueToString + " (CustomerNote)");

            // Page 1 of size 10 starts at row 0.
            SilverBusinessEntityList notes = Page(host, "CustomerNotes", "Author", "EQ", "1", 1, 10);
            Program.PrintErrors("synched", notes.Errors);
            Program.Print("synched", "CustomerNotes Author EQ 1: " + notes.Base.SelectCount + " found: " + Names(notes) + ", note " + notes[0].Data.Property("Note").ValueToString);
        }

        /// <summary>
        /// Page pageNumber (from 1) of pageSize rows of a configured list, searched on one property.
        /// </summary>
        public static SilverBusinessEntityList Page(Host host, string listName, string searchProperty, string searchOperator, object searchValue, int pageNumber, int pageSize)
        {
            // The start row is (pageNumber - 1) * pageSize, so page 1 starts at 0 and page 3 of
            // size 2 starts at 4. Only the searched property gets a value and an operator; every
            // other property stays as NewSearchEntity left it.
            SilverBusinessEntityList list = host.NewList(listName);
            SilverBusinessEntity search = host.NewSearchEntity(list.Configuration);
            search.Data.Property(searchProperty).Value = searchValue;
            search.Data.Property(searchProperty).SearchOperator = searchOperator;
            list.GetEntities(search, host.BusinessObjects, (pageNumber - 1) * pageSize, pageSize);
            return list;
        }

        /// <summary>
        /// A customer and its note: the note's key is the customer's key, copied once the customer exists.
        /// </summary>
        public static BusinessEntity AddWithNote(Host host, string name, string countryCode, int balance, string note, string author)
        {
            BusinessEntity entity = host.NewEntity("CustomerWithNote");
            // The values are set only after this fetch, so nothing the fetch loads into the new
            // entity can replace them.
            entity.Fetch("", host.BusinessObjects, null, false, false);
            entity.Property("Name").Value = name;
            entity.Property("CountryCode").Value = countryCode;
            entity.Property("Balance").Value = balance;
            entity.Property("Note").Value = note;
            entity.Property("Author").Value = author;
            // Base entities come in mapping order, so any base entity mapped before the synced one
            // has already been created when the key is copied into CustomerID.
            foreach (IBaseEntity baseEntity in entity.BaseEntities)
            {
                if (baseEntity.BehaviourIsSynced)
                {
                    entity.Property("CustomerID").Value = entity.KeyProperty.Value;
                }
                ISilverBusinessObject businessObject = host.BusinessObject(baseEntity);
                businessObject.Create(baseEntity, entity);
                Program.PrintErrors("add", businessObject.Errors);
                // Errors are cleared after printing, so the next base entity's create reports only
                // its own errors.
                businessObject.Errors.Clear();
            }
            return entity;
        }

        private static void AddCustomers(Host host)
        {
            OleDbJobs.Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            OleDbJobs.Add(host, "Country", "Code", "BE", "Name", "Belgium");
            // Four of these five customers are NL, the country that the paged searches ask for.
            OleDbJobs.Add(host, "Customer", "Name", "Bravo", "CountryCode", "NL", "Balance", 300);
            OleDbJobs.Add(host, "Customer", "Name", "Charlie", "CountryCode", "BE", "Balance", 200);
            OleDbJobs.Add(host, "Customer", "Name", "Delta", "CountryCode", "NL", "Balance", 50);
            OleDbJobs.Add(host, "Customer", "Name", "Echo", "CountryCode", "NL", "Balance", 400);
            OleDbJobs.Add(host, "Customer", "Name", "Foxtrot", "CountryCode", "NL", "Balance", 250);
        }

        public static string Names(SilverBusinessEntityList list)
        {
            List<string> names = new List<string>();
            foreach (SilverBusinessEntity entity in list)
            {
                // Each row shows as "Name Balance", and the rows are joined with ", ".
                names.Add(entity.Data.Property("Name").ValueToString + " " + entity.Data.Property("Balance").ValueToString);
            }
            return string.Join(", ", names);
        }
    }
}
