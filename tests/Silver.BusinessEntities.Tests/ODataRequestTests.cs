/*
 * Pins the exact OData request URIs and filter fragments built by SilverODataRequestBuilder,
 * SilverODataRetrieveBuilder, the And/Or builders and FilterPredicate, by comparing them with
 * literal expected strings. Most request tests check the unescaped AbsoluteUri, which fixes both
 * the query order and the literal forms, and add a check on the raw URI where percent-encoding
 * matters. Filter tests pass a protocol version of 3 or 4, and that version decides between older
 * forms such as substringof and guid'...' and newer ones such as contains and bare GUIDs. Each
 * test makes its own builder, so no state is shared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Example;
using Silver.BusinessEntities.OData;
using Xunit;

namespace Silver.BusinessEntities.Tests
{
    public class ODataRequestTests
    {
        private const string Root = "http://127.0.0.1:5000/odata";
        /// <summary>
        /// Kept in lower case so that it can appear in expected output exactly as given, as in the
        /// version-4 NE row where the key is written bare.
        /// </summary>
        private const string Id = "6f9619ff-8b86-d011-b42d-00c04fc964ff";

        [Fact]
        public void Request_WithSelectFilterOrderTopAndSkip()
        {
            SilverODataRequestBuilder rb = new SilverODataRequestBuilder(Root, "Orders");
            rb.AppendSelect("Id");
            rb.AppendSelect("Name");
            // Id is appended a second time, yet the expected $select is Id,Name, so a repeated
            // field is dropped and the first order is kept.
            rb.AppendSelect("Id");
            // The value holds an ampersand and a quote: the expected text doubles the quote
            // ('A&B''s'), and the comparison is made on unescaped text so the ampersand's encoding
            // does not hide the literal.
            rb.AppendFilter("Name", "string", "A&B's", "EQ");
            // The OR group is appended as one filter and comes out in parentheses, joined to the
            // earlier predicate with "and".
            OData.OrBuilder either = new OData.OrBuilder();
            either.AppendFilter("Qty", "int", 1, "EQ");
            either.AppendFilter("Qty", "int", 2, "EQ");
            rb.AppendFilter(either);
            rb.AppendOrderBy("Name", "DESC");
            // "DESC" is written as lower-case desc, and an empty direction writes only the field
            // name.
            rb.AppendOrderBy("Id", "");
            rb.TopRows = 10;
            rb.SkipRows = 20;

            Uri uri = rb.Request();
            // The raw URI must carry spaces as %20, which the unescaped comparison below cannot
            // show.
            Assert.Contains("$filter=Name%20eq%20", uri.AbsoluteUri);
            // The parts come out as $top, $skip, $select, $filter, $orderby, whatever order the
            // builder calls were made in.
            Assert.Equal(Root + "/Orders?$top=10&$skip=20&$select=Id,Name"
                + "&$filter=Name eq 'A&B''s' and (Qty eq 1 or Qty eq 2)&$orderby=Name desc,Id",
                Uri.UnescapeDataString(uri.AbsoluteUri));
        }

        [Fact]
        public void Request_Count_KeepsOnlyTheFilter()
        {
            // Root is given here with a trailing slash, and the expected URI still has a single
            // slash before Orders.
            SilverODataRequestBuilder rb = new SilverODataRequestBuilder(Root + "/", "Orders");
            // With Count set, the request goes to the $count segment and keeps only $filter:
            // select, orderby, top and skip are all left out.
            rb.Count = true;
            rb.AppendSelect("Id");
            rb.AppendFilter("Qty", "int", 5, "GT");
            rb.AppendOrderBy("Id", "asc");
            rb.TopRows = 10;
            rb.SkipRows = 20;

            // Compared escaped, so "Qty gt 5" must appear as Qty%20gt%205.
            Assert.Equal(Root + "/Orders/$count?$filter=Qty%20gt%205", rb.Request().AbsoluteUri);
        }

        /// <summary>
        /// A guid key is lower-cased and wrapped as guid'...', a string key has its quote doubled,
        /// and an int key is written bare.
        /// </summary>
        [Theory]
        [InlineData("6F9619FF-8B86-D011-B42D-00C04FC964FF", "guid", "Orders(guid'6f9619ff-8b86-d011-b42d-00c04fc964ff')")]
        [InlineData("O'Neil", "string", "Orders('O''Neil')")]
        [InlineData("42", "int", "Orders(42)")]
        public void Request_Key_AddressesOneEntityWithoutFilterOrOrder(string key, string dataType, string path)
        {
            SilverODataRequestBuilder rb = new SilverODataRequestBuilder(Root, "Orders");
            rb.PrimaryKey(key, dataType);
            // Filter and order set after the key do not show in the URI, because a key request
            // addresses one entity.
            rb.AppendFilter("Qty", "int", 5, "GT");
            rb.AppendOrderBy("Id", "asc");

            Assert.Equal(Root + "/" + path, rb.Request().AbsoluteUri);
        }

        // Keys of other types take their literal in the protocol's form, whatever the culture.
        [Fact]
        public void Request_Key_OtherTypes()
        {
            // nl-NL writes a comma as its decimal separator, so culture-bound formatting would
            // give 0,1234567891; the culture is put back in the finally so that later tests on
            // this thread do not run under it.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
            try
            {
                foreach ((object key, string path) in new (object, string)[] {
                    (0.1234567891, "Orders(0.1234567891)"), (2.5m, "Orders(2.5)"), (new DateTime(2024, 3, 5), "Orders(datetime'2024-03-05T00:00:00')") })
                {
                    SilverODataRequestBuilder rb = new SilverODataRequestBuilder(Root, "Orders");
                    // An empty data type lets the literal form be chosen from the runtime type:
                    // double and decimal are written bare with a dot, and DateTime is written as
                    // datetime'yyyy-MM-ddTHH:mm:ss'.
                    rb.PrimaryKey(key, "");
                    Assert.Equal(Root + "/" + path, rb.Request().AbsoluteUri);
                }
                // Filter values follow the same rule, so 1.5 stays 1.5 under nl-NL.
                Assert.Equal("Qty gt 1.5", new FilterPredicate("Qty", "float", 1.5, "GT", 4).Filter());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        // A second key request on the same builder takes only its own key.
        [Fact]
        public void RetrieveRequest_Key_TakesTheLastKey()
        {
            Host host = TestHost.Create(new Dictionary<string, string> { { "odata", Root + "/" } });
            BusinessEntity product = host.NewEntity("Product");
            // The key property is found by its mapping's PrimaryKey flag, not by its name.
            BaseEntityProperty key = product.BaseEntities[0].Properties.Find(p => p.Mapping.PrimaryKey);
            SilverODataRetrieveBuilder rb = new SilverODataRetrieveBuilder(Root, "Products");
            key.Value = Guid.NewGuid();
            // The URI from this first call is discarded; only the second call's result is checked.
            rb.Request(product.BaseEntities[0], product, key.Value);
            key.Value = new Guid(Id);

            // The retrieve builder addresses the record through $filter on ID with a bare GUID,
            // and EndsWith shows that the filter holds only the second key.
            Assert.EndsWith("$filter=ID eq " + Id, Uri.UnescapeDataString(rb.Request(product.BaseEntities[0], product, key.Value).AbsoluteUri));
        }

        [Fact]
        public void Request_Apply_TakesTheFilterAsFirstStep()
        {
            SilverODataRequestBuilder rb = new SilverODataRequestBuilder(Root, "Orders");
            // The apply expression is set before the filter, but the filter still comes out as the
            // first step, "filter(...)/", and no separate $filter is written.
            rb.ApplyExpression = "groupby((City),aggregate(Qty with sum as Total))";
            rb.AppendFilter("Qty", "int", 3, "GT");

            Assert.Equal(Root + "/Orders?$apply=filter(Qty gt 3)/groupby((City),aggregate(Qty with sum as Total))",
                Uri.UnescapeDataString(rb.Request().AbsoluteUri));
        }

        /// <summary>
        /// CONTAINS is substringof(...) eq true in version 3 and contains(...) with no comparison
        /// in version 4, whereas NOTCONTAINS adds eq false in both versions and STARTSWITH keeps eq
        /// true. ISNULL writes eq null, and NEVER writes the always-false 1 eq 2.
        /// </summary>
        [Theory]
        [InlineData("string", "ab", "CONTAINS", 3, "substringof('ab',Name) eq true")]
        [InlineData("string", "ab", "CONTAINS", 4, "contains(Name,'ab')")]
        [InlineData("string", "ab", "NOTCONTAINS", 3, "substringof('ab',Name) eq false")]
        [InlineData("string", "ab", "NOTCONTAINS", 4, "contains(Name,'ab') eq false")]
        [InlineData("string", "ab", "STARTSWITH", 4, "startswith(Name,'ab') eq true")]
        [InlineData("guid", "6F9619FF-8B86-D011-B42D-00C04FC964FF", "EQ", 3, "Name eq guid'6f9619ff-8b86-d011-b42d-00c04fc964ff'")]
        [InlineData("guid", Id, "NE", 4, "Name ne " + Id)]
        [InlineData("", null, "ISNULL", 4, "Name eq null")]
        [InlineData("", "", "NEVER", 4, "1 eq 2")]
        public void Filter_FormsByOperatorAndVersion(string dataType, object value, string op, int version, string expected)
        {
            Assert.Equal(expected, new FilterPredicate("Name", dataType, value, op, version).Filter());
        }

        /// <summary>
        /// EQ on a date, and on a datetime as well, becomes the half-open day [day, next day), so
        /// the 14:30 time is dropped and 2024-03-05 gives ge 03-05 and lt 03-06. NE is the
        /// complement, and GT keeps the full timestamp.
        /// </summary>
        [Theory]
        [InlineData("date", "2024-03-05", "EQ", "(D ge datetime'2024-03-05' and D lt datetime'2024-03-06')")]
        [InlineData("date", "2024-03-05", "NE", "(D lt datetime'2024-03-05' or D ge datetime'2024-03-06')")]
        [InlineData("datetime", "2024-03-05T14:30:00", "EQ", "(D ge datetime'2024-03-05' and D lt datetime'2024-03-06')")]
        [InlineData("datetime", "2024-03-05T14:30:00", "GT", "D gt datetime'2024-03-05T14:30:00'")]
        public void Filter_DateForms(string dataType, string value, string op, string expected)
        {
            // Parsed with the invariant culture so that the test data does not depend on the
            // machine's culture.
            DateTime date = DateTime.Parse(value, CultureInfo.InvariantCulture);

            Assert.Equal(expected, new FilterPredicate("D", dataType, date, op, 4).Filter());
        }

        // NOTBETWEEN is the complement of BETWEEN: the bounds stay, an end at midnight takes in that day.
        [Theory]
        [InlineData("date", "2024-01-01", "2024-01-03", "BETWEEN", "(D ge datetime'2024-01-01' and D lt datetime'2024-01-04')")]
        [InlineData("datetime", "2024-03-05T10:00:00", "2024-03-07T12:00:00", "NOTBETWEEN", "(D lt datetime'2024-03-05T10:00:00' or D gt datetime'2024-03-07T12:00:00')")]
        [InlineData("datetime", "2024-03-05T10:00:00", "2024-03-07", "NOTBETWEEN", "(D lt datetime'2024-03-05T10:00:00' or D gt datetime'2024-03-08T00:00:00')")]
        public void Filter_DateRanges(string dataType, string from, string till, string op, string expected)
        {
            // For a date, BETWEEN 01-01 to 01-03 ends at lt 01-04. For a datetime, an end of 12:00
            // is kept as it is, while an end at midnight on 03-07 becomes gt 03-08T00:00:00.
            FilterPredicate range = new FilterPredicate("D", dataType, DateTime.Parse(from, CultureInfo.InvariantCulture), DateTime.Parse(till, CultureInfo.InvariantCulture), op);

            Assert.Equal(expected, range.Filter());
        }

        // IN values render once as a block, joined to the other fragments by the builder's operator.
        [Theory]
        [InlineData("In")]
        [InlineData("IN")]
        public void Filter_InBlock_JoinsTheOtherFragments(string op)
        {
            // Both "In" and "IN" are accepted, and the two Code values are collected into one in
            // ('a','b') fragment that comes before the Qty predicate.
            OData.AndBuilder both = new OData.AndBuilder();
            both.AppendFilter("Code", "string", "a", op);
            both.AppendFilter("Code", "string", "b", op);
            both.AppendFilter("Qty", "int", 1, "GT");

            Assert.Equal("(Code in ('a','b') and Qty gt 1)", both.Filter());

            // Lists on two properties are joined by the builder's operator and grouped.
            OData.AndBuilder lists = new OData.AndBuilder();
            // A single IN value is still written as a list, ('a').
            lists.AppendFilter("Code", "string", "a", op);
            lists.AppendFilter("Qty", "int", 1, op);
            lists.AppendFilter("Qty", "int", 2, op);

            Assert.Equal("(Code in ('a') and Qty in (1,2))", lists.Filter());
        }

        // An untyped Int32 is inferred as int (FilterPredicate.cs:113 names it "System.Int").
        [Theory]
        [InlineData("int")]
        [InlineData("")]
        public void Filter_IntBetween(string dataType)
        {
            // Outside dates, BETWEEN is inclusive at both ends, with ge and le.
            Assert.Equal("(Qty ge 1 and Qty le 5)", new FilterPredicate("Qty", dataType, 1, 5, "BETWEEN").Filter());
        }

        [Theory]
        [InlineData("guid", "GT")]
        [InlineData("int", "LIKE")]
        public void Filter_UnsupportedOperator_Throws(string dataType, string op)
        {
            // Assert.Throws matches only the exact type, so these combinations must throw a plain
            // System.Exception and not a subclass of it.
            Assert.Throws<Exception>(() => new FilterPredicate("Name", dataType, Id, op, 4).Filter());
        }
    }
}
