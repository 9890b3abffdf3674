/*
 * Integration tests that run the business-entity host against a local ODataService serving the
 * example's odata.json, reading, creating, updating, deleting, validating, listing and looking up
 * products and categories over HTTP. ODataServiceFixture starts one service for the whole test
 * class, and each test takes a fresh host from Host() so that a cached answer from an earlier host
 * cannot hide what the service holds. The shared service is changed by the create, update and
 * delete tests. The listing test with IN/NOTIN and the restart test therefore start a fixture of
 * their own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Example;
using Silver.Cache;
using Silver.Configuration;
using Silver.Stubs.Services;
using Xunit;

namespace Silver.BusinessEntities.Tests
{
    /// <summary>
    /// The OData stand-in over the example's data file, on a free local port, for the tests of one class.
    /// </summary>
    public sealed class ODataServiceFixture : IDisposable
    {
        /// <summary>
        /// Public so that tests can stop the service, restart it on its Port, and read BaseAddress.
        /// </summary>
        public readonly ODataService Service;

        public ODataServiceFixture()
        {
            // Starts in the test output folder and walks up the parents until a folder holds
            // examples/Example/Data/odata.json.
            DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "examples", "Example", "Data", "odata.json")))
            {
                folder = folder.Parent;
            }
            Service = new ODataService(Path.Combine(folder.FullName, "examples", "Example", "Data", "odata.json"));
            // Started on port 0, with the port actually used taken afterwards from BaseAddress and
            // Port.
            Service.Start(0);
        }

        /// <summary>
        /// A new host (with its own caches, as a later request has) on the stand-in.
        /// </summary>
        public Host Host()
        {
            // The host's "odata" setting points at this service, so every request this host makes
            // goes to it.
            return TestHost.Create(new Dictionary<string, string> { { "odata", Service.BaseAddress } });
        }

        public void Dispose()
        {
            // Stops the service; the restart test shows that Start can be called again after this.
            Service.Dispose();
        }
    }

    public class ODataTests : IClassFixture<ODataServiceFixture>
    {
        /// <summary>
        /// Product keys in the data file: Hammer is read and used for validation, Saw has its price
        /// changed, and Coffee is deleted.
        /// </summary>
        private const string Hammer = "0a1c1e4e-0001-4c1a-9a3e-000000000001";
        private const string Saw = "0a1c1e4e-0001-4c1a-9a3e-000000000002";
        private const string Coffee = "0a1c1e4e-0001-4c1a-9a3e-000000000006";

        private readonly ODataServiceFixture fixture;

        public ODataTests(ODataServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Fetch_ReadsTheProductWithItsCategoryName()
        {
            BusinessEntity product = fixture.Host().Fetch("Product", Hammer);

            Assert.Empty(product.Errors);
            Assert.Equal("Hammer", product.Property("Name").ValueToString);
            // LookUpValue holds the category's name, not its code, so the fetch also resolves the
            // CategoryCode lookup.
            Assert.Equal("Tools", product.Property("CategoryCode").Base.LookUpValue);
        }

        [Fact]
        public void Create_StoresTheProductUnderItsGeneratedKey()
        {
            Host host = fixture.Host();
            BusinessEntity product = host.NewEntity("Product");
            // Fetched with an empty key before any values are set; after the save, KeyProperty
            // holds the key that the read-back uses.
            product.Fetch("", host.BusinessObjects, null, false, false);
            product.Property("Code").Value = "P200";
            product.Property("Name").Value = "Pliers";
            product.Property("Price").Value = 9;

            // Save is given the operation name and a call that performs it on the product's
            // business object, and reports whether that succeeded.
            Assert.True(ODataJobs.Save(host, "add", product, p => p.Create(product.BaseEntities[0], product)));

            // A new host reads from the service rather than from the caches of the host that
            // wrote.
            BusinessEntity stored = fixture.Host().Fetch("Product", product.KeyProperty.ValueToString);
            Assert.Empty(stored.Errors);
            Assert.Equal("Pliers", stored.Property("Name").ValueToString);
        }

        [Fact]
        public void Update_ChangesTheStoredValue()
        {
            Host host = fixture.Host();
            BusinessEntity product = host.Fetch("Product", Saw);
            product.Property("Price").Value = 31;

            Assert.True(ODataJobs.Save(host, "update", product, p => p.Update(product.BaseEntities[0], product, false)));

            Assert.Equal("31", fixture.Host().Fetch("Product", Saw).Property("Price").ValueToString);
        }

        [Fact]
        public void Delete_RemovesTheProduct()
        {
            Host host = fixture.Host();
            BusinessEntity product = host.Fetch("Product", Coffee);

            Assert.True(ODataJobs.Save(host, "delete", product, p => p.Delete(product.BaseEntities[0])));

            // Once the product is deleted, a fetch reports the miss as a "Record not found" error
            // instead of throwing.
            Assert.Contains(fixture.Host().Fetch("Product", Coffee).Errors, e => e.Message.Contains("Record not found"));
        }

        /// <summary>
        /// The product carries Hammer's ID. Creating it with P001 is refused, while updating it
        /// with P001 is accepted, so on update the record's own key is left out of the duplicate
        /// check.
        /// </summary>
        [Theory]
        [InlineData("P001", "create", false)]
        [InlineData("P999", "create", true)]
        [InlineData("P001", "update", true)]
        public void Validate_RefusesACodeAnotherProductHas(string code, string crudMethod, bool expected)
        {
            Host host = fixture.Host();
            BusinessEntity product = host.NewEntity("Product");
            IBaseEntity baseEntity = product.BaseEntities[0];
            baseEntity.Properties.Find(p => p.Name == "ID").Value = Hammer;
            baseEntity.Properties.Find(p => p.Name == "Code").Value = code;
            ISilverBusinessObject products = host.BusinessObject(baseEntity);

            // Only the Code property is checked, and a refusal comes back as false while Errors
            // stays empty.
            bool valid = products.Validate(baseEntity, new BaseEntityProperties { baseEntity.Properties.Find(p => p.Name == "Code") }, crudMethod);

            Assert.Empty(products.Errors);
            Assert.Equal(expected, valid);
        }

        [Fact]
        public void List_FiltersOrdersAndReadsTheSecondPage()
        {
            // SelectCount is the total number of BOOK products (4), not the rows on the page. With
            // two rows to a page ordered by price, page 2 holds the third and fourth, Cookbook and
            // Novel.
            SilverBusinessEntityList list = ODataJobs.List(fixture.Host(), "Products", "CategoryCode", "BOOK", "Price", 2, 2);

            Assert.Empty(list.Errors);
            Assert.Equal(4, list.Base.SelectCount);
            Assert.Equal(2, list.Base.PageIndex);
            Assert.Equal(new[] { "Cookbook", "Novel" }, list.ConvertAll(p => p.Data.Property("Name").ValueToString).ToArray());
        }

        // On a service of its own, as other tests here add and delete products.
        [Theory]
        [InlineData("IN", "Atlas, Cookbook, Dictionary, Hammer, Novel, Saw")]
        [InlineData("NOTIN", "Coffee")]
        public void List_SearchesInOrNotInTheListedValues(string searchOperator, string names)
        {
            // All seven products are present here: six in BOOK or TOOL and Coffee outside them.
            using (ODataServiceFixture service = new ODataServiceFixture())
            {
                Host host = service.Host();
                SilverBusinessEntityList list = host.NewList("Products");
                SilverBusinessEntity search = host.NewSearchEntity(list.Configuration);
                search.Data.Property("CategoryCode").SearchOperator = searchOperator;
                // SearchOperator decides between in and not in, and InValues gives the listed
                // codes.
                search.Data.Property("CategoryCode").InValues = new List<object> { "BOOK", "TOOL" };
                // Orders the result by Name, which gives the alphabetical lists expected below.
                search.Data.Property("Name").RuntimeOrderFieldActive = true;
                list.GetEntities(search, host.BusinessObjects, 0, 10);

                Assert.Empty(list.Errors);
                Assert.Equal(names, string.Join(", ", list.ConvertAll(p => p.Data.Property("Name").ValueToString)));
            }
        }

        [Fact]
        public void LookUps_ListTheCategoriesAndNameOne()
        {
            Host host = fixture.Host();
            LookUpConfiguration categories = host.BaseEntities.Find(p => p.Name == "Product").PropertyMappings.Find(p => p.BaseEntityPropertyName == "CategoryCode").InputControl.LookUp;
            // No cache is given, so each call goes to the service.
            SilverLookUpDataObject lookUps = new SilverLookUpDataObject(host.SecurityProperties, null, host, host);

            DataTable rows = lookUps.RetrieveDataSet(categories, false).Tables[0];
            string name = lookUps.SingleValueLookUpRetrieve(new BaseEntityPropertyLookUp { Configuration = categories, FieldValue = "FOOD" });

            Assert.Empty(lookUps.Errors);
            Assert.Equal(3, rows.Rows.Count);
            Assert.Equal("Food", name);
        }

        // A session where append takes its property from the function; display data of several columns is joined.
        [Fact]
        public void LookUps_KeepTheSessionFilterAndJoinSeveralDisplayColumns()
        {
            Host host = fixture.Host();
            host.SetSessionProperty("Category", "TOOL");
            LookUpConfiguration categories = host.BaseEntities.Find(p => p.Name == "Product").PropertyMappings.Find(p => p.BaseEntityPropertyName == "CategoryCode").InputControl.LookUp;
            // The append names FOOD, but FieldValueFunction replaces that value with the session's
            // Category, TOOL, so only one category remains and FOOD gets no display value.
            categories.LookUpDomainBase.QueryExtensions.Where.Appends.Add(new LookUpQueryExtensionsWhereAppend { FieldName = "Code", DataType = "string", Operator = "EQ", FieldValue = "FOOD", FieldValueFunction = "SilverSession.Category" });
            // The display columns are separated by ';', and their values are joined with " - ", as
            // in "TOOL - Tools".
            categories.LookUpDomainBase.DisplayDataColumnName = "Code;Name";
            SilverLookUpDataObject lookUps = new SilverLookUpDataObject(host.SecurityProperties, null, host, host);

            Assert.Equal(1, lookUps.LookUpRowCount(new BaseEntityPropertyLookUp { Configuration = categories }));
            Assert.Equal("", lookUps.SingleValueLookUpRetrieve(new BaseEntityPropertyLookUp { Configuration = categories, FieldValue = "FOOD" }));
            Assert.Equal("TOOL - Tools", lookUps.SingleValueLookUpRetrieve(new BaseEntityPropertyLookUp { Configuration = categories, FieldValue = "TOOL" }));
        }

        // A read that failed while the service was down is not cached: once it is back, it is read.
        [Fact]
        public void Reads_WithACacheAskTheServiceAgainAfterAFailedRead()
        {
            using ODataServiceFixture restarted = new ODataServiceFixture();
            Host host = restarted.Host();
            // One cache controller is shared by the business object and the lookup object, so that
            // both of their reads pass through it.
            SilverDataObjectCacheController cache = new SilverDataObjectCacheController();
            int index = host.BusinessObjects.FindIndex(p => p.Configuration.Domain == "OData");
            // The host's OData business object is replaced with one that uses the cache.
            host.BusinessObjects[index] = new SilverODataBusinessObject(host.BusinessObjects[index].Configuration, cache, host, host);
            LookUpConfiguration categories = host.BaseEntities.Find(p => p.Name == "Product").PropertyMappings.Find(p => p.BaseEntityPropertyName == "CategoryCode").InputControl.LookUp;
            SilverLookUpDataObject lookUps = new SilverLookUpDataObject(host.SecurityProperties, cache, host, host);

            // With the service stopped, the fetch returns errors, the row count is 0 and the
            // lookup gives an empty string.
            restarted.Service.Dispose();
            Assert.NotEmpty(host.Fetch("Product", Hammer).Errors);
            Assert.Equal(0, lookUps.LookUpRowCount(new BaseEntityPropertyLookUp { Configuration = categories }));
            Assert.Equal("", lookUps.SingleValueLookUpRetrieve(new BaseEntityPropertyLookUp { Configuration = categories, FieldValue = "FOOD" }));
            // Restarted on the same port so that the host's configured address reaches it again.
            restarted.Service.Start(restarted.Service.Port);

            // These reads succeed, so none of the failures above was stored in the cache.
            BusinessEntity product = host.Fetch("Product", Hammer);
            Assert.Empty(product.Errors);
            Assert.Equal("Hammer", product.Property("Name").ValueToString);
            Assert.Equal(3, lookUps.LookUpRowCount(new BaseEntityPropertyLookUp { Configuration = categories }));
            Assert.Equal("Food", lookUps.SingleValueLookUpRetrieve(new BaseEntityPropertyLookUp { Configuration = categories, FieldValue = "FOOD" }));
        }
    }
}
