/*
 * Creates the Country and Customer tables through the library's OleDB controller, then runs one
 * pass of jobs over them: add, fetch with a lookup, update, count, uniqueness checks, delete and a
 * fetch of an absent key. Every job reaches the data through the host's business objects except
 * RawColumn, which reads a stored column over its own OleDbConnection for comparison. Add and Save
 * loop over each base entity of an entity, print that business object's errors and clear them.
 * CreateTables must run before Run, which Program.NewHost does when it builds each host.
 */
using System;
using System.Data.OleDb;
using Silver.BusinessEntities;
using Silver.Cache;

namespace Example
{
    /// <summary>
    /// The OleDB jobs: add, fetch with a lookup, update, list, method, permissions, count, validate, delete.
    /// </summary>
    public static class OleDbJobs
    {
        public static void CreateTables(Host host)
        {
            // Takes the first configured OleDB domain, so at least one must exist; RawColumn reads
            // the same entry and so reaches the same database.
            string connectionString = host.Solution.Domains.OleDB[0].ConnectionString;
            SilverOleDBController controller = new SilverOleDBController();
            // The column list is passed as a raw SQL fragment, so the bracketed names and types
            // here are exactly what the table gets.
            controller.CreateTable("Country", "[Code] nvarchar(3) PRIMARY KEY, [Name] nvarchar(100)", connectionString);
            controller.CreateTable("Customer", "[ID] uniqueidentifier PRIMARY KEY, [Name] nvarchar(100), [CountryCode] nvarchar(3), [Email] nvarchar(200), "
                + "[Balance] int, [Active] bit, [Secret] nvarchar(400), [CreatedOn] datetime", connectionString);
            // The controller gathers the errors of both CreateTable calls, and they are printed
            // once here.
            Program.PrintErrors("tables", controller.Errors);
        }

        public static void Run(Host host)
        {
            // The countries are added before the customer so that the customer's CountryCode "NL"
            // has a row to resolve against when the lookup is printed.
            Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            Add(host, "Country", "Code", "BE", "Name", "Belgium");
            // No ID is given; the key is read back from KeyProperty after the create, and every
            // later fetch and the raw read use that string.
            BusinessEntity customer = Add(host, "Customer", "Name", "Alpha", "CountryCode", "NL", "Email", "alpha@example.org", "Balance", 100, "Active", true, "Secret", "s3cret", "CreatedOn", new DateTime(2026, 1, 2, 3, 4, 5));
            string key = customer.KeyProperty.ValueToString;

            BusinessEntity fetched = host.Fetch("Customer", key);
            Program.PrintErrors("fetch", fetched.Errors);
            // Prints the code beside the lookup value the library resolved for it, and the Secret
            // property beside the column as RawColumn reads it, so any difference between the two
            // shows.
            Program.Print("fetch", fetched.Property("Name").ValueToString + ", country " + fetched.Property("CountryCode").ValueToString
                + " (" + fetched.Property("CountryCode").Base.LookUpValue + "), secret " + fetched.Property("Secret").ValueToString
                + " (stored " + RawColumn(host, "Customer", "Secret", "ID", key) + ")");

            // Only the in-memory entity changes here; Save writes it back, and the new Fetch shows
            // what was actually stored rather than this object.
            fetched.Property("Name").Value = "Alpha Ltd";
            fetched.Property("Balance").Value = 250;
            Save(host, fetched);
            BusinessEntity updated = host.Fetch("Customer", key);
            Program.Print("update", updated.Property("Name").ValueToString + ", balance " + updated.Property("Balance").ValueToString);

            // In the search entity, CountryCode "NL" becomes the filter; only Alpha was added with
            // NL in this database, so the count expected here is 1.
            BusinessEntity search = host.NewEntity("Customer").MakeSearchEntity();
            search.Property("CountryCode").Value = "NL";
            Program.Print("count", "customers in NL: " + host.BusinessObject(search.BaseEntities[0]).Count(search.BaseEntities[0]));

            // The same name is checked twice: once for a new entity under "create", and once for
            // the stored row that already holds it under "update". This contrasts how the crud
            // method changes the outcome.
            BusinessEntity duplicate = host.NewEntity("Customer");
            duplicate.Property("Name").Value = "Alpha Ltd";
            Program.Print("validate", "new customer named Alpha Ltd: " + (Validate(host, duplicate, "Name", "create") ? "accepted" : "refused")
                + "; Alpha Ltd itself on update: " + (Validate(host, updated, "Name", "update") ? "accepted" : "refused"));

            BusinessEntity belgium = host.Fetch("Country", "BE");
            // The && short-circuits, so Delete is called only when DeletePermission returns true;
            // otherwise deleted stays false.
            bool deleted = belgium.DeletePermission() && host.BusinessObject(belgium.BaseEntities[0]).Delete(belgium.BaseEntities[0]);
            // Fetches BE again and prints its Errors, which show what a fetch reports once the row
            // is gone.
            Program.Print("delete", "BE " + (deleted ? "deleted" : "not deleted") + ", fetch after: " + string.Join("; ", host.Fetch("Country", "BE").Errors.ConvertAll(p => p.Message)));

            BusinessEntity missing = host.Fetch("Customer", Guid.Empty.ToString());
            Program.Print("mistake", "fetch of an absent key: " + string.Join("; ", missing.Errors.ConvertAll(p => p.Message)));
        }

        /// <summary>
        /// Writes each base entity of the entity through its business object, as the host does on save.
        /// </summary>
        public static bool Save(Host host, BusinessEntity entity)
        {
            // Starts true and is combined with &=, so one failing base entity makes the result
            // false while the later base entities are still written.
            bool success = true;
            foreach (IBaseEntity baseEntity in entity.BaseEntities)
            {
                ISilverBusinessObject businessObject = host.BusinessObject(baseEntity);
                success &= businessObject.Update(baseEntity, entity, false);
                Program.PrintErrors("update", businessObject.Errors);
                // Cleared after printing, so the same errors are not printed again if this
                // business object is asked once more.
                businessObject.Errors.Clear();
            }
            return success;
        }

        /// <summary>
        /// Whether the value of the named property is unique in the table of the entity's main base entity.
        /// </summary>
        public static bool Validate(Host host, BusinessEntity entity, string propertyName, string crudMethod)
        {
            // Only the first base entity is validated, and the set holds just the one named
            // property, so only that value's uniqueness is checked.
            IBaseEntity baseEntity = entity.BaseEntities[0];
            BaseEntityProperties validationProperties = new BaseEntityProperties();
            validationProperties.Add(entity.Property(propertyName).Base);
            return host.BusinessObject(baseEntity).Validate(baseEntity, validationProperties, crudMethod);
        }

        /// <summary>
        /// One column of one row as the table holds it, read past the library.
        /// </summary>
        public static string RawColumn(Host host, string table, string column, string keyColumn, string key)
        {
            using (OleDbConnection connection = new OleDbConnection(host.Solution.Domains.OleDB[0].ConnectionString))
            {
                // Table and column names are bracketed and joined into the SQL text, while the key
                // goes in as a positional "?" parameter, as OleDb expects.
                OleDbCommand command = new OleDbCommand("SELECT [" + column + "] FROM [" + table + "] WHERE [" + keyColumn + "] = ?", connection);
                command.Parameters.Add(new OleDbParameter { Value = key });
                connection.Open();
                // Convert.ToString turns a missing row (null) or a NULL column (DBNull) into an
                // empty string.
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// A new entity with the given property values, created through its business object.
        /// </summary>
        public static BusinessEntity Add(Host host, string entityName, params object[] values)
        {
            BusinessEntity entity = host.NewEntity(entityName);
            // Runs before the values are set, so for the given properties the pairs below
            // overwrite whatever this fetch fills in.
            entity.Fetch("", host.BusinessObjects, null, false, false);
            // The values alternate name, value. With 4 values, i takes 0 and 2; a fifth, unpaired
            // value is ignored because i + 1 < Length fails. Each name must be a string, or the
            // cast throws.
            for (int i = 0; i + 1 < values.Length; i += 2)
            {
                entity.Property((string)values[i]).Value = values[i + 1];
            }
            foreach (IBaseEntity baseEntity in entity.BaseEntities)
            {
                ISilverBusinessObject businessObject = host.BusinessObject(baseEntity);
                // Each base entity is created separately. Its errors are printed and cleared, and
                // one "created"/"not created" line is printed per base entity.
                bool created = businessObject.Create(baseEntity, entity);
                Program.PrintErrors("add", businessObject.Errors);
                businessObject.Errors.Clear();
                Program.Print("add", entityName + " " + entity.KeyProperty.ValueToString + (created ? " created" : " not created"));
            }
            return entity;
        }
    }
}
