using System;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Example
{
    /// <summary>
    /// The Entity Server jobs: an ESERepository entity (Supplier) and an ESCRepository entity (Contact) added,
    /// fetched, updated and listed through the server at the --entityserver address, and an ESERepository
    /// entity (CustomerRecord) that has an OleDB connection string and so is read from the example database.
    /// </summary>
    public static class EntityServerJobs
    {
        public static void Run(Host host)
        {
            OleDbJobs.Add(host, "Supplier", "Code", "S3", "Name", "Zenith Tools", "City", "Utrecht", "Rating", 5, "ContractDate", new DateTime(2026, 1, 2, 3, 4, 5));
            Show("ese fetch", host.Fetch("Supplier", "S3"), "Name", "Rating", "ContractDate");
            Update(host, host.Fetch("Supplier", "S3"), "Rating", 2);
            Show("ese fetch", host.Fetch("Supplier", "S3"), "Name", "Rating");
            ShowList("ese list", List(host, "Suppliers", "City", "Utrecht"), "Code", "Name");

            string id = Guid.NewGuid().ToString();
            OleDbJobs.Add(host, "Contact", "ID", id, "Name", "Carla Smit", "Email", "carla@example.org", "City", "Utrecht");
            Show("esc fetch", host.Fetch("Contact", id), "Name", "Email");
            Update(host, host.Fetch("Contact", id), "Email", "carla.smit@example.org");
            Show("esc fetch", host.Fetch("Contact", id), "Name", "Email");
            ShowList("esc list", List(host, "Contacts", "City", "Utrecht"), "Name", "Email");

            BusinessEntity customer = OleDbJobs.Add(host, "Customer", "Name", "Beta", "Email", "beta@example.org", "Balance", 250);
            Show("ese direct", host.Fetch("CustomerRecord", customer.KeyProperty.ValueToString), "Name", "Email", "Balance");
        }

        /// <summary>
        /// Sets the given property values on a fetched entity and updates its main base entity through its business object.
        /// </summary>
        public static bool Update(Host host, BusinessEntity entity, params object[] values)
        {
            for (int i = 0; i + 1 < values.Length; i += 2)
            {
                entity.Property((string)values[i]).Value = values[i + 1];
            }
            IBaseEntity baseEntity = entity.BaseEntities.Find(p => p.BehaviourIsMain);
            ISilverBusinessObject businessObject = host.BusinessObject(baseEntity);
            bool updated = businessObject.Update(baseEntity, entity, false);
            Program.PrintErrors("update", businessObject.Errors);
            businessObject.Errors.Clear();
            Program.Print("update", entity.Configuration.Name + " " + entity.KeyProperty.ValueToString + (updated ? " updated" : " not updated"));
            return updated;
        }

        /// <summary>
        /// The entities of a configured list whose properties equal the given search values.
        /// </summary>
        public static SilverBusinessEntityList List(Host host, string listName, params object[] search)
        {
            SilverBusinessEntityList list = host.NewList(listName);
            SilverBusinessEntity searchEntity = host.NewSearchEntity(list.Configuration);
            for (int i = 0; i + 1 < search.Length; i += 2)
            {
                searchEntity.Data.Property((string)search[i]).Value = search[i + 1];
            }
            list.GetEntities(searchEntity, host.BusinessObjects, 0, 10);
            Program.PrintErrors("list", list.Errors);
            return list;
        }

        private static void Show(string job, BusinessEntity entity, params string[] names)
        {
            Program.PrintErrors(job, entity.Errors);
            Program.Print(job, entity.Configuration.Name + " " + entity.KeyProperty.ValueToString + ": " + Values(entity, names));
        }

        private static void ShowList(string job, SilverBusinessEntityList list, params string[] names)
        {
            foreach (SilverBusinessEntity item in list)
            {
                Program.Print(job, Values((BusinessEntity)item.Data, names));
            }
        }

        private static string Values(BusinessEntity entity, string[] names)
        {
            string text = "";
            foreach (string name in names)
            {
                text += (text.Length > 0 ? ", " : "") + name + " " + entity.Property(name).ValueToString;
            }
            return text;
        }
    }
}
