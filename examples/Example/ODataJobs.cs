/*
 * Drives one OData service end to end: a filtered, ordered page of products, then the category
 * lookup as a list and as a single value. It then creates product P100, fetches it, updates it and
 * deletes it, with a validation of another new product in between. Each write goes through Save,
 * which uses the business object of the entity's first base entity and clears its errors after
 * printing them. Lists and lookups take their business objects, session and token provider from
 * the host.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Silver.BusinessEntities;
using Silver.Configuration;

namespace Example
{
    /// <summary>
    /// The OData jobs against the service given by --odata: a list with a filter, an order and a second
    /// page, lookups, add, fetch, update, validate and delete of a product.
    /// </summary>
    public static class ODataJobs
    {
        public static void Run(Host host)
        {
            // Start row 2 with a page size of 2 is the second page: the third and fourth BOOK
            // products by descending price.
            SilverBusinessEntityList list = List(host, "Products", "CategoryCode", "BOOK", "Price", 2, 2);
            Program.PrintErrors("list", list.Errors);
            List<string> rows = new List<string>();
            foreach (SilverBusinessEntity row in list)
            {
                rows.Add(row.Data.Property("Name").ValueToString + " " + row.Data.Property("Price").ValueToString);
            }
            Program.Print("list", "BOOK by price desc, page " + list.Base.PageIndex + " of " + list.Base.PageCount + " (" + list.Base.SelectCount + " found): " + string.Join(", ", rows));

            SilverLookUpDataObject lookUps = new SilverLookUpDataObject(host.SecurityProperties, null, host, host);
            // The lookup configuration comes from the CategoryCode mapping of the Product base
            // entity, not from an entity instance.
            LookUpConfiguration categories = host.BaseEntities.Find(p => p.Name == "Product").PropertyMappings.Find(p => p.BaseEntityPropertyName == "CategoryCode").InputControl.LookUp;
            List<string> items = new List<string>();
            // Assumes the result has a first table, and reads its Code and Name columns by name.
            foreach (DataRow row in lookUps.RetrieveDataSet(categories, false).Tables[0].Rows)
            {
                items.Add(row["Code"] + " " + row["Name"]);
            }
            // A lookup built by hand around the same configuration. FieldValue is the code whose
            // display value SingleValueLookUpRetrieve returns.
            BaseEntityPropertyLookUp lookUp = new BaseEntityPropertyLookUp { Configuration = categories, FieldValue = "TOOL" };
            Program.PrintErrors("lookup", lookUps.Errors);
            Program.Print("lookup", "categories: " + string.Join(", ", items) + "; TOOL is " + lookUps.SingleValueLookUpRetrieve(lookUp));

            BusinessEntity added = host.NewEntity("Product");
            // The values are set only after this empty-key fetch, so nothing it loads can replace
            // them.
            added.Fetch("", host.BusinessObjects, null, false, false);
            added.Property("Code").Value = "P100";
            added.Property("Name").Value = "Wrench";
            added.Property("CategoryCode").Value = "TOOL";
            added.Property("Price").Value = 20;
            bool created = Save(host, "add", added, p => p.Create(added.BaseEntities[0], added));
            // The key is read after Create because the fetch, update and delete below all use it.
            string key = added.KeyProperty.ValueToString;
            Program.Print("add", "P100 " + key + (created ? " created" : " not created"));

            BusinessEntity product = host.Fetch("Product", key);
            Program.PrintErrors("fetch", product.Errors);
            Program.Print("fetch", product.Property("Code").ValueToString + " " + product.Property("Name").ValueToString + ", price " + product.Property("Price").ValueToString
                + ", category " + product.Property("CategoryCode").ValueToString + " (" + product.Property("CategoryCode").Base.LookUpValue + ")");

            product.Property("Price").Value = 22;
            // Updates the entity that was just fetched, so its other properties keep the values
            // read from the service.
            bool updated = Save(host, "update", product, p => p.Update(product.BaseEntities[0], product, false));
            Program.Print("update", "P100 price 22: " + (updated ? "saved" : "not saved"));

            BusinessEntity duplicate = host.NewEntity("Product");
            IBaseEntity duplicateBase = duplicate.BaseEntities[0];
            // Built without a fetch: only the base entity's Code is set, and only that property is
            // passed to Validate in create mode. A false result is printed as a duplicate.
            duplicateBase.Properties.Find(p => p.Name == "Code").Value = "P001";
            ISilverBusinessObject products = host.BusinessObject(duplicateBase);
            bool valid = products.Validate(duplicateBase, new BaseEntityProperties { duplicateBase.Properties.Find(p => p.Name == "Code") }, "create");
            Program.PrintErrors("validate", products.Errors);
            Program.Print("validate", "new product with code P001: " + (valid ? "accepted" : "refused (duplicate)"));

            // Deletes through the fetched entity's first base entity, the same one that Save uses
            // to find the business object.
            bool deleted = Save(host, "delete", product, p => p.Delete(product.BaseEntities[0]));
            Program.Print("delete", "P100: " + (deleted ? "deleted" : "not deleted"));
        }

        /// <summary>
        /// Runs a create, update or delete on the business object of the entity's main base entity and prints its errors.
        /// </summary>
        public static bool Save(Host host, string job, BusinessEntity entity, Func<ISilverBusinessObject, bool> action)
        {
            // BaseEntities[0] decides which business object handles the write, so the entity's
            // first mapped base entity is the one saved.
            ISilverBusinessObject businessObject = host.BusinessObject(entity.BaseEntities[0]);
            bool done = action(businessObject);
            Program.PrintErrors(job, businessObject.Errors);
            // Errors are cleared after printing, so the next Save on the same business object
            // prints only its own errors.
            businessObject.Errors.Clear();
            return done;
        }

        /// <summary>
        /// One page of a list: rows whose filterProperty equals filterValue, ordered by orderProperty descending.
        /// </summary>
        public static SilverBusinessEntityList List(Host host, string listName, string filterProperty, object filterValue, string orderProperty, int startRowIndex, int pageSize)
        {
            // The start row is passed to GetEntities as it is, not as a page number the way
            // ListJobs.Page takes it. The filter property gets only a value; no search operator is
            // set on it.
            SilverBusinessEntityList list = host.NewList(listName);
            SilverBusinessEntity search = host.NewSearchEntity(list.Configuration);
            search.Data.Property(filterProperty).Value = filterValue;
            // Both order settings go on the same property, which makes it the runtime order field,
            // sorted descending.
            search.Data.Property(orderProperty).RuntimeOrderFieldActive = true;
            search.Data.Property(orderProperty).RuntimeOrderDirection = OrderPropertyDefaultSortOrder.Descending;
            list.GetEntities(search, host.BusinessObjects, startRowIndex, pageSize);
            return list;
        }
    }
}
