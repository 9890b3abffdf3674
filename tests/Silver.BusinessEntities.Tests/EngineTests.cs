/*
 * Exercises lookups, configured methods, permissions, row filters, security exceptions and
 * business-object registration against a new host from TestHost.Create for each test, seeded
 * through OleDbJobs.Add. Most tests change the configuration returned by host.Entity or
 * host.BaseEntities before the fetch, list or lookup under test, so the change is in place when
 * the engine reads it. Lookup tests call a SilverLookUpDataObject and finish by checking its
 * Errors list. Where rows come back in database order, the private Sorted helper orders the
 * comma-joined result first so the expected string can be fixed.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using Example;
using Silver.Cache;
using Silver.Configuration;
using Silver.Models.EditModel.Lookup;
using Silver.Security;
using Xunit;

namespace Silver.BusinessEntities.Tests
{
    /// <summary>
    /// Lookups, configured methods, security and a business object that is not
    /// configured, through the example's host and configuration.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Session user id that, set as SilverUserID, turns the external-user case in
        /// Permission_FollowsTheUserType from denied to allowed.
        /// </summary>
        private const string SuperUser = "4EB13E6C-C412-4B0C-8860-CB155A82B85A";

        /// <summary>
        /// Lists, filters, resolves and counts the countries through one lookup object, then checks
        /// that none of these calls recorded an error.
        /// </summary>
        [Fact]
        public void LookUp_ListsFiltersResolvesAndCountTheCountries()
        {
            Host host = TestHost.Create();
            OleDbJobs.Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            OleDbJobs.Add(host, "Country", "Code", "BE", "Name", "Belgium");
            // The lookup's field value is BE, which SingleValueLookUpRetrieve later resolves to
            // its name.
            BaseEntityPropertyLookUp countries = EngineJobs.CountryLookUp(host, "BE");
            SilverLookUpDataObject lookUps = EngineJobs.LookUps(host);

            // With false each row carries code and name, as in "BE Belgium"; with true only the
            // code is listed.
            Assert.Equal("BE Belgium, NL Netherlands", Sorted(EngineJobs.Rows(lookUps.RetrieveDataSet(countries.Configuration, false))));
            Assert.Equal("BE, NL", Sorted(EngineJobs.Rows(lookUps.RetrieveDataSet(countries.Configuration, true))));
            // STARTSWITH on Name with "Bel" keeps Belgium and drops Netherlands.
            SilverLookUpFilters filters = new SilverLookUpFilters { new SilverLookUpFilter("Name", "Bel", "STARTSWITH") };
            Assert.Equal("BE Belgium", EngineJobs.Rows(lookUps.RetrieveDataSet(countries.Configuration, filters)));
            Assert.Equal("Belgium", lookUps.SingleValueLookUpRetrieve(countries));
            // The count covers every row of the lookup (2), not just the one matching the field
            // value BE.
            Assert.Equal(2, lookUps.LookUpRowCount(countries));
            Assert.Empty(lookUps.Errors);
        }

        // A read that failed is not cached: once the database opens again the lookup reads it.
        [Fact]
        public void LookUp_WithACacheReadsAgainAfterAFailedRead()
        {
            Host host = TestHost.Create();
            OleDbJobs.Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            BaseEntityPropertyLookUp countries = EngineJobs.CountryLookUp(host, "NL");
            // Built directly with a SilverDataObjectCacheController so that reads go through the
            // cache this test is about.
            SilverLookUpDataObject lookUps = new SilverLookUpDataObject(host.SecurityProperties, new SilverDataObjectCacheController(), host, host);
            // DataSource of the OleDB connection string is the database file, so renaming it makes
            // every open fail.
            string database = new OleDbConnection(host.Solution.Domains.OleDB[0].ConnectionString).DataSource;

            File.Move(database, database + ".away");
            // With the file gone, the count falls back to 0 and the single value to "", with no
            // exception.
            Assert.Equal(0, lookUps.LookUpRowCount(countries));
            Assert.Equal("", lookUps.SingleValueLookUpRetrieve(countries));
            File.Move(database + ".away", database);
            // Sets the code again, whatever the failed retrieve left in FieldValue, so the next
            // read looks up NL.
            countries.FieldValue = "NL";

            // Both reads now hit the restored database, proving the failed results were not kept
            // in the cache.
            Assert.Equal(1, lookUps.LookUpRowCount(countries));
            Assert.Equal("Netherlands", lookUps.SingleValueLookUpRetrieve(countries));
        }

        // An aggregate lookup counts its groups, as many as the rows it lists.
        [Fact]
        public void LookUp_CountOfAnAggregateLookUpIsItsNumberOfGroups()
        {
            Host host = TestHost.Create();
            OleDbJobs.Add(host, "Customer", "Name", "Alpha", "CountryCode", "NL");
            OleDbJobs.Add(host, "Customer", "Name", "Beta", "CountryCode", "NL");
            OleDbJobs.Add(host, "Customer", "Name", "Gamma", "CountryCode", "BE");
            // Reuses the country lookup's configuration and repoints it at Customer, grouped by
            // CountryCode with COUNT(*) as Customers.
            LookUpConfiguration perCountry = EngineJobs.CountryLookUp(host, "").Configuration;
            perCountry.LookupType = LookupType.Aggregate;
            perCountry.LookUpDomainBase.DataSourceName = "Customer";
            perCountry.LookUpDomainBase.QueryExtensions.GroupBy = new LookUpQueryExtensionsGroupBy { Columns = { new LookUpQueryExtensionsGroupByColumn { FieldName = "CountryCode" } } };
            perCountry.LookUpDomainBase.QueryExtensions.Aggregate = new LookUpQueryExtensionsAggregate { Columns = new List<LookUpQueryExtensionsAggregateColumn> { new LookUpQueryExtensionsAggregateColumn { Function = LookupAggregateFunction.Count, FieldName = "*", Alias = "Customers" } } };
            SilverLookUpDataObject lookUps = EngineJobs.LookUps(host);

            // Customers Alpha and Beta share NL and Gamma is BE, so three rows fall into two
            // groups.
            Assert.Equal(2, lookUps.RetrieveDataSet(perCountry, new SilverLookUpFilters()).Tables[0].Rows.Count);
            // RetrieveCount gives 2, the group count, not the 3 customer rows.
            Assert.Equal(2, lookUps.RetrieveCount(perCountry, null));
            Assert.Empty(lookUps.Errors);
        }

        // An unknown code resolves to nothing and clears the field; an empty one queries nothing.
        [Theory]
        [InlineData("XX", null)]
        [InlineData("", "")]
        public void LookUp_SingleValueOfAnUnknownOrEmptyCodeIsEmpty(string code, string fieldValueAfter)
        {
            // Only NL exists, so "XX" finds nothing and FieldValue ends null, while "" runs no
            // query and leaves FieldValue as "".
            Host host = TestHost.Create();
            OleDbJobs.Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            BaseEntityPropertyLookUp lookUp = EngineJobs.CountryLookUp(host, code);
            SilverLookUpDataObject lookUps = EngineJobs.LookUps(host);

            Assert.Equal("", lookUps.SingleValueLookUpRetrieve(lookUp));
            Assert.Equal(fieldValueAfter, lookUp.FieldValue);
            // Neither case counts as an error.
            Assert.Empty(lookUps.Errors);
        }

        /// <summary>
        /// The fetched customer starts active with balance 100, so the Deactivate button is enabled
        /// until the method has run.
        /// </summary>
        [Fact]
        public void ExecuteMethod_WritesItsValuesAndThePreValidationDisablesTheButton()
        {
            Host host = TestHost.Create();
            string key = OleDbJobs.Add(host, "Customer", "Name", "Alpha", "Balance", 100, "Active", true).KeyProperty.ValueToString;
            BusinessEntity customer = host.Fetch("Customer", key);
            // Runtime method of the fetched entity; its button state and errors are updated by
            // PreValidateMethods.
            BusinessEntityRuntimeMethod deactivate = customer.Methods.Find(p => p.Name == "Deactivate");
            Assert.False(deactivate.GuiButtonStateDisabled);

            // Running Deactivate writes its configured values: Active false and Balance 0.
            Assert.True(customer.ExecuteMethod("Deactivate"));
            // Re-evaluates the methods on the changed record; only after this call does the button
            // state reflect Active false.
            customer.PreValidateMethods();

            Assert.Empty(customer.Errors);
            Assert.Equal(false, customer.Property("Active").Value);
            Assert.Equal(0, customer.Property("Balance").Value);
            // The prevalidation disables the button but does not hide it, and its single error
            // explains why.
            Assert.True(deactivate.GuiButtonStateDisabled);
            Assert.False(deactivate.GuiButtonStateHide);
            Assert.Equal("Customer is already inactive", Assert.Single(deactivate.Errors).Message);
        }

        // A parameter value is resolved from the session or another property before it is written,
        // typed by the target; a target must be named Base.Property and exist.
        [Theory]
        [InlineData("Customer.Balance", "SilverSession.UserHID", 1, null)]
        [InlineData("Customer.Name", "BusinessEntityProperty:Customer.Email", "alpha@example.org", null)]
        [InlineData("Balance", "7", 100, "FullyQualifiedPropertyName expected [Balance]")]
        [InlineData("Customer.Missing", "7", 100, "Targeted property [Customer.Missing] not found")]
        public void ExecuteMethod_ResolvesEachParameterIntoItsTarget(string target, string value, object expected, string error)
        {
            // Each case replaces the Deactivate parameters with one target and value, then checks
            // which property changed and the first error.
            Host host = TestHost.Create();
            BusinessEntityMethod method = host.Entity("Customer").Methods.Find(p => p.Name == "Deactivate");
            // Clears the configured parameters before the fetch, so the fetched entity's method
            // carries only the parameter added next.
            method.Parameters.RemoveAll(p => true);
            method.Parameters.Add(new BusinessEntityMethodParameter { PropertyName = target, NewPropertyValue = value });
            string key = OleDbJobs.Add(host, "Customer", "Name", "Alpha", "Email", "alpha@example.org", "Balance", 100).KeyProperty.ValueToString;
            BusinessEntity customer = host.Fetch("Customer", key);

            // ExecuteMethod returns true even when a parameter is reported as an error; the error
            // only lands in customer.Errors.
            Assert.True(customer.ExecuteMethod("Deactivate"));

            // Name is checked for the Name target; Balance for every other case, where the two bad
            // targets must leave it at 100.
            string property = target.Contains("Name") ? "Name" : "Balance";
            Assert.Equal(expected, customer.Property(property).Value);
            // Compares only the first error's message, or null when there is none.
            Assert.Equal(error, customer.Errors.Count > 0 ? customer.Errors[0].Message : null);
        }

        /// <summary>
        /// Customer's configuration denies delete and allows retrieve; the KeyAccount row filter
        /// lets Rich (100) in and keeps Poor (10) out.
        /// </summary>
        [Fact]
        public void Permission_ConfigurationBlocksDeleteAllowsRetrieveAndTheRowFilterDeniesALowBalance()
        {
            Host host = TestHost.Create();
            string rich = OleDbJobs.Add(host, "Customer", "Name", "Rich", "Balance", 100).KeyProperty.ValueToString;
            string poor = OleDbJobs.Add(host, "Customer", "Name", "Poor", "Balance", 10).KeyProperty.ValueToString;
            BusinessEntity customer = host.Fetch("Customer", rich);

            Assert.False(customer.DeletePermission());
            Assert.True(customer.RetrievePermission());
            // A privileged action without a client key is not trusted.
            customer.PrivilegedActions.Add(new PrivilegedActionSecurity { Action = "BusinessEntitySecurity:Allow", Name = "Customer", SolutionName = "Example" });
            // Adding the Allow action for Customer leaves delete denied.
            Assert.False(customer.DeletePermission());

            // The row filter passes Rich with balance 100, so the name is read.
            Assert.Equal("Rich", host.Fetch("KeyAccount", rich).Property("Name").ValueToString);
            BusinessEntity denied = host.Fetch("KeyAccount", poor);
            // Poor's balance of 10 fails the filter: the entity is marked denied, its values stay
            // null and it carries exactly one error.
            Assert.True(denied.AccessDenied);
            Assert.Null(denied.Property("Name").Value);
            Assert.Equal("Insufficient rights", Assert.Single(denied.Errors).Message);
        }

        // AccessControllerType I/E follow AllowInternalUser/AllowExternalUser (Customer allows
        // internal users only), C is always let in, an unknown type never, the super user always.
        [Theory]
        [InlineData("I", null, true)]
        [InlineData("E", null, false)]
        [InlineData("C", null, true)]
        [InlineData("X", null, false)]
        [InlineData("E", SuperUser, true)]
        public void Permission_FollowsTheUserType(string accessControllerType, string silverUserId, bool allowed)
        {
            // Session properties are set before NewEntity so the permission check of the new
            // entity sees them.
            Host host = TestHost.Create();
            host.SetSessionProperty("AccessControllerType", accessControllerType);
            if (silverUserId != null)
            {
                host.SetSessionProperty("SilverUserID", silverUserId);
            }

            // RetrievePermission is checked on a new, unfetched Customer, so only the session's
            // user type and user id decide.
            Assert.Equal(allowed, host.NewEntity("Customer").RetrievePermission());
        }

        // The KeyAccount row filter on Customer.Balance (100, or null) with other operators and
        // values: compared as int, BETWEEN inclusive, a null value or a value of the wrong type denies.
        [Theory]
        [InlineData("GE", "Constant:50", 100, true)]
        [InlineData("LT", "Constant:50", 100, false)]
        [InlineData("BETWEEN", "Constant:50|Constant:100", 100, true)]
        [InlineData("NOTBETWEEN", "Constant:50|Constant:100", 100, false)]
        [InlineData("IN", "Constant:10|Constant:100", 100, true)]
        [InlineData("GE", "Constant:50", null, false)]
        [InlineData("GE", "Constant:many", 100, false)]
        public void RowFilter_AllowsOnlyMatchingRecords(string filterOperator, string values, object balance, bool allowed)
        {
            // Overwrites the operator and values of KeyAccount's first security filter, then
            // fetches one customer through KeyAccount.
            Host host = TestHost.Create();
            BusinessEntitySecurityFilter filter = host.Entity("KeyAccount").Security.Filters[0];
            filter.Operator = filterOperator;
            // Values are split on '|': BETWEEN 50|100 gives two bounds, and with balance 100 it
            // allows since the upper bound is inclusive.
            filter.FilterValues = new List<BusinessEntitySecurityFilterValue>();
            foreach (string value in values.Split('|'))
            {
                filter.FilterValues.Add(new BusinessEntitySecurityFilterValue { Value = value });
            }
            // Balance may be null in the theory, giving a record whose filtered value is empty.
            string key = OleDbJobs.Add(host, "Customer", "Name", "Rich", "Balance", balance).KeyProperty.ValueToString;

            // AccessDenied is the inverse of the expected outcome for each operator and value.
            Assert.Equal(!allowed, host.Fetch("KeyAccount", key).AccessDenied);
        }

        // A failing filter is rescued by a matching exception unless it overrules exceptions.
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void RowFilter_AnExceptionRescuesAFilterThatDoesNotOverruleIt(bool overruleExceptions, bool allowed)
        {
            // Founder's balance 10 fails the KeyAccount filter, but the Retrieve exception
            // Customer.Balance EQ 10 matches it.
            Host host = TestHost.Create();
            BusinessEntityConfigurationSecurity security = host.Entity("KeyAccount").Security;
            // With OverruleExceptions true the filter still denies Founder despite the matching
            // exception.
            security.Filters[0].OverruleExceptions = overruleExceptions;
            security.Exceptions.Add(new BusinessEntitySecurityException
            {
                Name = "Founder", CrudMethod = "Retrieve", BusinessEntityProperty = "Customer.Balance", Operator = "EQ",
                ExceptionValues = { new BusinessEntitySecurityExceptionValue { Value = "Constant:10" } }
            });
            string key = OleDbJobs.Add(host, "Customer", "Name", "Founder", "Balance", 10).KeyProperty.ValueToString;

            Assert.Equal(!allowed, host.Fetch("KeyAccount", key).AccessDenied);
        }

        // A KeyAccount list: its row filter (Balance GE 50) lets in, by an IN exception from the countries lookup, the
        // customers of a country in the Country table.
        [Fact]
        public void Page_SecurityExceptionFromALookUpLetsItsRowsIn()
        {
            // Only NL is in the Country table: Rich (BE, 100) passes the filter, Poor (NL, 10) is
            // let in by the exception, Away (BE, 10) by neither.
            Host host = TestHost.Create();
            OleDbJobs.Add(host, "Country", "Code", "NL", "Name", "Netherlands");
            OleDbJobs.Add(host, "Customer", "Name", "Rich", "CountryCode", "BE", "Balance", 100);
            OleDbJobs.Add(host, "Customer", "Name", "Poor", "CountryCode", "NL", "Balance", 10);
            OleDbJobs.Add(host, "Customer", "Name", "Away", "CountryCode", "BE", "Balance", 10);
            // KeyAccount's CountryCode mapping is promoted and given the string type before the
            // exception on Customer.CountryCode is added.
            BusinessEntityPropertyMapping countryCode = host.Entity("KeyAccount").PropertyMappings.Find(p => p.PropertyName == "CountryCode");
            countryCode.Promote = true;
            countryCode.DataType = "string";
            // The exception's IN values come from the lookup on the Customer base entity's
            // CountryCode input control, so they are the codes in the Country table.
            host.Entity("KeyAccount").Security.Exceptions.Add(new BusinessEntitySecurityException
            {
                Name = "KnownCountry", CrudMethod = "Retrieve", BusinessEntityProperty = "Customer.CountryCode", Operator = "IN",
                InLookUpConfiguration = host.BaseEntities.Find(p => p.Name == "Customer").PropertyMappings.Find(p => p.BaseEntityPropertyName == "CountryCode").InputControl.LookUp
            });
            // A list name of its own: strategies are cached per list name.
            string name = "KeyAccounts" + Guid.NewGuid().ToString("N");
            // A list configuration whose Base and EntityConfiguration both point at KeyAccount,
            // under the unique name built above.
            host.Lists.Add(new SilverBusinessEntityListConfiguration
            {
                Name = name, Base = { Name = name, EntityConfiguration = host.Entity("KeyAccount") },
                EntityConfiguration = new SilverBusinessEntityConfiguration { Name = "KeyAccount", Base = host.Entity("KeyAccount") }
            });

            // No operator or value on Name and a first page of ten, so which rows appear depends
            // on security alone.
            SilverBusinessEntityList list = ListJobs.Page(host, name, "Name", "", null, 1, 10);

            Assert.Empty(list.Errors);
            // Away is the row left out.
            Assert.Equal("Poor 10, Rich 100", Sorted(ListJobs.Names(list)));
        }

        // ArchivedCustomer's base entity names business object ArchiveDb, which the host never made.
        [Fact]
        public void Fetch_ReportsABusinessObjectThatIsNotConfigured()
        {
            Host host = TestHost.Create();

            // The key is a new Guid, so the failure comes from the missing business object, not
            // from a missing record.
            BusinessEntity archived = host.Fetch("ArchivedCustomer", Guid.NewGuid().ToString());

            // The first error names the missing business object, and the entity is also marked
            // denied.
            Assert.Equal("BusinessEntity: A request was received from sourcecode requesting a non-existing BusinessObject", archived.Errors[0].Message);
            Assert.True(archived.AccessDenied);
        }

        // A business object named as one of another domain is added beside it; one of the same domain is not.
        [Fact]
        public void BusinessObjects_AddsASecondDomainUnderTheSameName()
        {
            Host host = TestHost.Create();
            // The OleDB business object the host created under the name ExampleDb.
            ISilverBusinessObject exampleDb = host.BusinessObjects.Find(p => p.Name == "ExampleDb");

            // Same name, other domain: this one is added beside the existing one.
            host.BusinessObjects.Add(new SilverODataBusinessObject(new BusinessObjectConfiguration { Name = "ExampleDb", Domain = "OData" }));
            // Same name and same domain as the existing one: this one is not added.
            host.BusinessObjects.Add(new SilverOleDBBusinessObject(exampleDb.Configuration));

            // Exactly two ExampleDb entries remain, in the order OleDB then OData.
            Assert.Equal(new[] { "OleDB", "OData" }, host.BusinessObjects.FindAll(p => p.Name == "ExampleDb").ConvertAll(p => p.Configuration.Domain));
        }

        /// <summary>
        /// Splits on ", ", sorts ordinally and joins again; "NL Netherlands, BE Belgium" becomes
        /// "BE Belgium, NL Netherlands", and "" stays "".
        /// </summary>
        private static string Sorted(string rows)
        {
            string[] items = rows.Split(", ");
            Array.Sort(items, StringComparer.Ordinal);
            return string.Join(", ", items);
        }
    }
}
