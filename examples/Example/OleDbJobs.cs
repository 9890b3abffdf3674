using System;
using Silver.BusinessEntities;

namespace Example
{
    /// <summary>
    /// The OleDB jobs: add, fetch with a lookup, update, list, method, permissions, count, validate, delete.
    /// </summary>
    public static class OleDbJobs
    {
        public static void CreateTables(Host host)
        {
            string connectionString = host.Solution.Domains.OleDB[0].ConnectionString;
            SilverOleDBController controller = new SilverOleDBController();
            controller.CreateTable("Country", "[Code] nvarchar(3) PRIMARY KEY, [Name] nvarchar(100)", connectionString);
            controller.CreateTable("Customer", "[ID] uniqueidentifier PRIMARY KEY, [Name] nvarchar(100), [CountryCode] nvarchar(3), [Email] nvarchar(200), "
                + "[Balance] int, [Active] bit, [Secret] nvarchar(400), [CreatedOn] datetime", connectionString);
            Program.PrintErrors("tables", controller.Errors);
        }

        public static void Run(Host host)
        {
            Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            Add(host, "Country", "Code", "BE", "Name", "Belgium");
            BusinessEntity customer = Add(host, "Customer", "Name", "Alpha", "CountryCode", "NL", "Email", "alpha@example.org", "Balance", 100, "Active", true, "Secret", "s3cret", "CreatedOn", new DateTime(2026, 1, 2, 3, 4, 5));
            string key = customer.KeyProperty.ValueToString;

            BusinessEntity fetched = host.Fetch("Customer", key);
            Program.PrintErrors("fetch", fetched.Errors);
            Program.Print("fetch", fetched.Property("Name").ValueToString + ", country " + fetched.Property("CountryCode").ValueToString
                + " (" + fetched.Property("CountryCode").Base.LookUpValue + "), secret " + fetched.Property("Secret").ValueToString);
        }

        /// <summary>
        /// A new entity with the given property values, created through its business object.
        /// </summary>
        public static BusinessEntity Add(Host host, string entityName, params object[] values)
        {
            BusinessEntity entity = host.NewEntity(entityName);
            entity.Fetch("", host.BusinessObjects, null, false, false);
            for (int i = 0; i + 1 < values.Length; i += 2)
            {
                entity.Property((string)values[i]).Value = values[i + 1];
            }
            foreach (IBaseEntity baseEntity in entity.BaseEntities)
            {
                ISilverBusinessObject businessObject = host.BusinessObject(baseEntity);
                bool created = businessObject.Create(baseEntity, entity);
                Program.PrintErrors("add", businessObject.Errors);
                businessObject.Errors.Clear();
                Program.Print("add", entityName + " " + entity.KeyProperty.ValueToString + (created ? " created" : " not created"));
            }
            return entity;
        }
    }
}
