/*
 * Checks the exact SQL text produced by the statement builders, the query builder, the where
 * predicates and the literal and name helpers. Each test fills a builder with values and compares
 * its output string with an expected one. Insert, update and delete builders take a dialect name
 * and columns and render through Statement(). The query builder is filled through Append calls and
 * paging properties and read back through SQL or CountQuery. The dialect cases run one build under
 * MSSQLSERVER, MSACCESS and SQLBASE, and the expected strings show how quoting, table hints,
 * collation and case folding differ.
 */
using System;
using System.Globalization;
using Silver.Configuration;
using Xunit;

namespace Silver.BusinessEntities.Tests
{
    public class SqlStatementTests
    {
        /// <summary>
        /// A fixed GUID in lowercase hyphenated form, which is how a Guid literal appears in the
        /// expected SQL; the SQLBASE cases expect it upper-cased.
        /// </summary>
        private const string Id = "6f9619ff-8b86-d011-b42d-00c04fc964ff";

        [Fact]
        public void Insert_RendersEachLiteralAndLeavesOutNullColumns()
        {
            SQLInsertBuilder insert = new SQLInsertBuilder("MSSQLSERVER");
            insert.TableName = "[dbo].[Orders]";
            insert.Columns.Add("[Id]", new Guid(Id));
            // The apostrophe must come out doubled and the string N-prefixed, giving N'O''Brien'.
            insert.Columns.Add("[Name]", "O'Brien");
            insert.Columns.Add("[Qty]", 5);
            // Doubles are expected wrapped as CAST(... as float); the ten-digit rate checks that
            // no digits are lost when the value becomes text.
            insert.Columns.Add("[Price]", 2.5);
            insert.Columns.Add("[Rate]", 0.1234567891);
            // A DateTime with a time part is expected in ISO 8601 form with seconds, while the
            // midnight value on the next line is expected as the date alone.
            insert.Columns.Add("[Placed]", new DateTime(2024, 3, 5, 14, 30, 0));
            insert.Columns.Add("[Due]", new DateTime(2024, 3, 5));
            // With the oledbimage type the bytes are not written inline; the value appears as a ?
            // placeholder.
            insert.Columns.Add("[Photo]", new byte[] { 1, 2 }, "oledbimage");
            // DBNull keeps the column and writes NULL, whereas the plain null on the next line
            // drops the column from both the column list and the value list.
            insert.Columns.Add("[Note]", DBNull.Value);
            insert.Columns.Add("[Skipped]", null);

            Assert.Equal("INSERT INTO [dbo].[Orders] ([Id], [Name], [Qty], [Price], [Rate], [Placed], [Due], [Photo], [Note]) "
                + "VALUES ('" + Id + "', N'O''Brien', 5, CAST(2.5 as float), CAST(0.1234567891 as float), '2024-03-05T14:30:00', '2024-03-05', ?, NULL)",
                insert.Statement());
        }

        // The mixed-case name must give the same statement: SQLStatementBase upper-cases it, and
        // so must the SET columns (SQLUpdateBuilder.cs:7 passes it on as given).
        [Theory]
        [InlineData("MSSQLSERVER")]
        [InlineData("MsSqlServer")]
        public void Update_SetsColumnsWhereAllKeysMatch(string oleDBType)
        {
            SQLUpdateBuilder update = new SQLUpdateBuilder(oleDBType);
            update.TableName = "[Orders]";
            update.Columns.Add("[Name]", "Ann");
            // A boolean true with the boolean type renders as 1.
            update.Columns.Add("[Done]", true, "boolean");
            // A GUID passed as a string with the guid type still gives a quoted literal; the two
            // key columns are joined with AND inside parentheses.
            update.PrimaryKeyColumns.Add("[Id]", Id, "guid");
            update.PrimaryKeyColumns.Add("[Line]", 2, "int");

            Assert.Equal("UPDATE [Orders] SET [Name] = N'Ann', [Done] = 1 WHERE ([Id] = '" + Id + "' AND [Line] = 2)",
                update.Statement());
        }

        [Fact]
        public void Delete_MatchesTheKey()
        {
            SQLDeleteBuilder delete = new SQLDeleteBuilder("MSSQLSERVER");
            delete.TableName = "[Orders]";
            // With a single key the WHERE clause has no parentheses, unlike the two-key update.
            delete.PrimaryKeyColumns.Add("[Id]", new Guid(Id));

            Assert.Equal("DELETE FROM [Orders] WHERE [Id] = '" + Id + "'", delete.Statement());
        }

        [Fact]
        public void Select_WithWhereOrderAndPage()
        {
            SilverQueryBuilder qb = new SilverQueryBuilder("MSSQLSERVER");
            qb.AppendSelect("o.[Id]");
            qb.AppendSelect("o.[Name]", "N");
            // The alias is written with AS, and MSSQLSERVER appends WITH(NOLOCK) after the table.
            qb.AppendFrom("[dbo].[Orders]", "o");
            // CONTAINS becomes LIKE with % on both sides of the value.
            qb.AppendWhere("o.[Name]", "string", "ab", "CONTAINS");
            qb.AppendWhere("o.[Qty]", "int", 5, "GE");
            qb.AppendOrderBy("o.[Name]", "DESC");
            // Page 3 of size 20 is expected as OFFSET 40: (3 − 1) × 20 rows are skipped, so page
            // numbers count from 1.
            qb.PageNumber = 3;
            qb.PageSize = 20;

            Assert.Equal("SELECT o.[Id], o.[Name] AS N FROM [dbo].[Orders] AS o WITH(NOLOCK) "
                + "WHERE (o.[Name] LIKE N'%ab%' AND o.[Qty] >= 5) ORDER BY o.[Name] DESC OFFSET 40 ROWS FETCH NEXT 20 ROWS ONLY",
                qb.SQL);
        }

        /// <summary>
        /// Paging without an ORDER BY must still emit ORDER BY (SELECT NULL), because SQL Server
        /// accepts OFFSET only after an ORDER BY. With page number 0 the Offset property is used as
        /// given, and a page size of 0 leaves out FETCH NEXT.
        /// </summary>
        [Theory]
        [InlineData(0, 20, 40, " ORDER BY (SELECT NULL) OFFSET 40 ROWS FETCH NEXT 20 ROWS ONLY")]
        [InlineData(0, 0, 40, " ORDER BY (SELECT NULL) OFFSET 40 ROWS")]
        public void Select_PagingWithoutOrder_OrdersByConstant(int pageNumber, int pageSize, int offset, string tail)
        {
            SilverQueryBuilder qb = new SilverQueryBuilder("MSSQLSERVER");
            qb.AppendSelect("[Id]");
            qb.AppendFrom("[Orders]");
            qb.PageNumber = pageNumber;
            qb.PageSize = pageSize;
            qb.Offset = offset;

            Assert.Equal("SELECT [Id] FROM [Orders] WITH(NOLOCK)" + tail, qb.SQL);
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(40, 20)]
        public void CountQuery_DropsSelectListOrderAndPaging(int offset, int pageSize)
        {
            SilverQueryBuilder qb = new SilverQueryBuilder("MSSQLSERVER");
            qb.AppendSelect("[Id]");
            qb.AppendFrom("[Orders]");
            qb.AppendWhere("[Qty]", "int", 5, "GT");
            qb.AppendOrderBy("[Id]", "ASC");
            qb.Offset = offset;
            qb.PageSize = pageSize;

            // The count form keeps FROM and WHERE but drops the select list, ORDER BY and paging,
            // whether or not an offset and a size are set. The double spaces around COUNT(*) are
            // part of the expected text.
            Assert.Equal("SELECT  COUNT(*)  FROM [Orders] WITH(NOLOCK) WHERE [Qty] > 5", qb.CountQuery);
        }

        [Theory]
        [InlineData("MSSQLSERVER", "SELECT TOP 60 o.Name AS N FROM Orders AS o WITH(NOLOCK)  LEFT JOIN Lines AS l WITH(NOLOCK) ON o.Id = l.OrderId COLLATE Latin1_General_CI_AS "
            + "WHERE (o.Code = N'x' AND o.Id = '6f9619ff-8b86-d011-b42d-00c04fc964ff' AND o.Active = 0)")]
        [InlineData("MSACCESS", "SELECT TOP 60 o.Name AS N FROM Orders AS o  LEFT JOIN Lines AS l ON o.Id = l.OrderId "
            + "WHERE (o.Code = 'x' AND o.Id = '6f9619ff-8b86-d011-b42d-00c04fc964ff' AND o.Active = 0)")]
        [InlineData("SQLBASE", "SELECT TOP 60 o.Name N FROM Orders o  LEFT JOIN Lines l ON @UPPER(o.Id) = @UPPER(l.OrderId) "
            + "WHERE (@UPPER(o.Code) = 'X' AND @UPPER(o.Id) = '6F9619FF-8B86-D011-B42D-00C04FC964FF' AND o.Active = 0)")]
        public void Select_DialectForms(string oleDBType, string expected)
        {
            SilverQueryBuilder qb = new SilverQueryBuilder(oleDBType);
            qb.Top = 60;
            qb.AppendSelect("o.Name", "N");
            qb.AppendFrom("Orders", "o");
            // The join condition is its own AndBuilder; with one predicate it is written without
            // parentheses.
            AndBuilder on = new AndBuilder();
            on.AppendWhere(new JoinPredicate("o.Id", "l.OrderId", "Latin1_General_CI_AS"));
            qb.AppendJoin(JoinType.LeftOuter, "Lines", "l", on);
            qb.AppendWhere("o.Code", "string", "x", "EQ");
            qb.AppendWhere("o.Id", "guid", Id, "EQ");
            qb.AppendWhere("o.Active", "boolean", false, "EQ");

            Assert.Equal(expected, qb.SQL);
        }

        // MSACCESS takes the plain '' literal for every LIKE form (WherePredicate.cs:250, :260).
        [Theory]
        [InlineData("MSSQLSERVER", "STARTSWITH", "[Name] LIKE N'ab%'")]
        [InlineData("MSACCESS", "CONTAINS", "[Name] LIKE '%ab%'")]
        [InlineData("MSACCESS", "STARTSWITH", "[Name] LIKE 'ab%'")]
        [InlineData("MSACCESS", "ENDSWITH", "[Name] LIKE '%ab'")]
        [InlineData("SQLBASE", "STARTSWITH", "@UPPER([Name]) LIKE 'AB%'")]
        public void Where_LikeForms(string oleDBType, string op, string expected)
        {
            // SQLBASE upper-cases both the column and the pattern, so its match ignores case.
            Assert.Equal(expected, new WherePredicate("[Name]", "string", "ab", op).SQL(oleDBType));
        }

        /// <summary>
        /// For a date, EQ becomes a half-open range from the day to the next day, GT becomes &gt;=
        /// the next day and LE becomes &lt; the next day; for example, 2024-03-05 GT gives &gt;=
        /// '2024-03-06'. A datetime with EQ is also widened to its whole day, but GE keeps the
        /// exact time. Only the float range end is expected in CAST form. An empty guid with EQ
        /// becomes IS NULL, NEVER becomes the always-false 1 = 2, and an untyped bool gives 1.
        /// </summary>
        [Theory]
        [InlineData("date", "2024-03-05", null, "EQ", "([D] >= '2024-03-05' AND [D] < '2024-03-06')")]
        [InlineData("date", "2024-03-05", null, "GT", "[D] >= '2024-03-06'")]
        [InlineData("date", "2024-03-05", null, "LE", "[D] < '2024-03-06'")]
        [InlineData("datetime", "2024-03-05T14:30:00", null, "EQ", "([D] >= '2024-03-05' AND [D] < '2024-03-06')")]
        [InlineData("datetime", "2024-03-05T14:30:00", null, "GE", "[D] >= '2024-03-05T14:30:00'")]
        [InlineData("int", 1, 5, "NOTBETWEEN", "[D] NOT BETWEEN 1 AND 5")]
        [InlineData("float", 1.5, 2.5, "BETWEEN", "[D] BETWEEN 1.5 AND CAST(2.5 as float)")]
        [InlineData("guid", "", null, "EQ", "[D] IS NULL")]
        [InlineData("", null, null, "ISNOTNULL", "[D] IS NOT NULL")]
        [InlineData("", null, null, "NEVER", "1 = 2")]
        [InlineData("", true, null, "EQ", "[D] = 1")]
        public void Where_OperatorForms(string dataType, object value, object rangeEnd, string op, string expected)
        {
            Assert.Equal(expected, new WherePredicate("[D]", dataType, value, rangeEnd, op).SQL("MSSQLSERVER"));
        }

        // Numbers are written with a decimal point whatever the culture.
        [Theory]
        [InlineData("float")]
        [InlineData("")]
        public void Where_NumberUnderCommaCulture(string dataType)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The culture is saved first and restored in finally, so nl-NL, which uses a comma as
            // the decimal separator, cannot carry over into later tests.
            CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
            try
            {
                // A decimal 1.5 must come out with a point for both the float type and an empty
                // type.
                Assert.Equal("[D] > 1.5", new WherePredicate("[D]", dataType, 1.5m, "GT").SQL("MSSQLSERVER"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        // The IN lists of security filters take each value's literal.
        [Theory]
        [InlineData("MSSQLSERVER", 0.1234567891, "CAST(0.1234567891 as float)")]
        [InlineData("MSSQLSERVER", 5L, "5")]
        public void LiteralValue_Forms(string oleDBType, object value, string expected)
        {
            // A long is expected plain, while a double gets the CAST form.
            Assert.Equal(expected, new SQLLiteralEx(oleDBType).LiteralValue(value));
        }

        [Fact]
        public void Where_InForms()
        {
            SQLValues values = new SQLValues();
            values.Add(new SQLValue(1));
            values.Add(new SQLValue(2));
            SilverQueryBuilder sub = new SilverQueryBuilder("MSSQLSERVER");
            // With NoLock off, WITH(NOLOCK) stays out of the subquery text.
            sub.NoLock = false;
            sub.AppendSelect("[OrderId]");
            sub.AppendFrom("[Lines]");

            // The string items already hold their quotes and are expected joined by commas as
            // given, with no further quoting.
            Assert.Equal("[Code] IN ('a','b')", new WherePredicate("[Code]", "string", new[] { "'a'", "'b'" }, "IN").SQL("MSSQLSERVER"));
            Assert.Equal("[Qty] NOT IN (1,2)", new WherePredicate("[Qty]", "int", values, "NOTIN").SQL("MSSQLSERVER"));
            // An empty value list yields 1 = 2, so IN over nothing matches no row instead of
            // producing an empty IN ().
            Assert.Equal("1 = 2", new WherePredicate("[Qty]", "int", new SQLValues(), "IN").SQL("MSSQLSERVER"));
            Assert.Equal("[Id] IN (SELECT [OrderId] FROM [Lines])", new WherePredicate("[Id]", "int", "IN", sub).SQL("MSSQLSERVER"));
        }

        [Theory]
        [InlineData("string", "LIKE")]
        [InlineData("guid", "GT")]
        public void Where_UnsupportedOperator_Throws(string dataType, string op)
        {
            // LIKE is not an accepted operator name for strings, nor GT for guids. Assert.Throws
            // requires the exact type Exception, not a subclass.
            Assert.Throws<Exception>(() => new WherePredicate("[D]", dataType, Id, op).SQL("MSSQLSERVER"));
        }

        /// <summary>
        /// With a database but an empty schema, the SQL Server form keeps the gap as "..". A column
        /// holding parentheses is left unbracketed. SQLBASE brackets nothing.
        /// </summary>
        [Theory]
        [InlineData("MSSQLSERVER", "dbo", "", "Orders", "Qty", "[dbo]..[Orders].[Qty]")]
        [InlineData("MSSQLSERVER", "", "dbo", "Orders", "UPPER(Name)", "[dbo].[Orders].UPPER(Name)")]
        [InlineData("SQLBASE", "", "dbo", "Orders", "Qty", "dbo.Orders.Qty")]
        public void QualifyColumnName_DialectForms(string oleDBType, string database, string schema, string table, string column, string expected)
        {
            Assert.Equal(expected, new SQLNameQualifierEx(oleDBType).QualifyColumnName(database, schema, table, column));
        }

        [Fact]
        public void QualifyTableName_WithoutDatabaseOrSchema()
        {
            // Null database and schema leave only the bracketed table name.
            Assert.Equal("[Orders]", SQLNameQualifier.QualifyTableName(null, null, "Orders"));
        }

        [Theory]
        [InlineData("MSSQLSERVER", "SELECT [T].[City], SUM([T].[Qty]) AS [To]]tal] FROM T WITH(NOLOCK) GROUP BY [T].[City] ORDER BY [To]]tal] DESC")]
        [InlineData("SQLBASE", "SELECT T.City, SUM(T.Qty) Total FROM T GROUP BY T.City ORDER BY Total DESC")]
        public void Select_AggregateForms(string oleDBType, string expected)
        {
            // For SQL Server the alias holds a ], which must be doubled inside brackets, giving
            // [To]]tal]. SQLBASE gets a plain alias because it writes identifiers without
            // brackets.
            string alias = oleDBType == "SQLBASE" ? "Total" : "To]tal";
            SilverQueryBuilder qb = new SilverQueryBuilder(oleDBType);
            qb.AppendGroupBy("T", "City");
            qb.AppendAggregate(Silver.Models.EditModel.Lookup.LookupAggregateFunction.Sum, "T", "Qty", alias);
            qb.AppendFrom("T");
            // The true argument is expected to mean DESC. Calling AppendFrom after the aggregate
            // calls does not change the clause order in the output.
            qb.AppendAggregateOrderBy(alias, true);

            Assert.Equal(expected, qb.SQL);
        }

        [Fact]
        public void Select_Aggregate_SqlBaseRejectsUnsafeIdentifier()
        {
            SilverQueryBuilder qb = new SilverQueryBuilder("SQLBASE");

            // SQLBASE rejects an alias containing a space with ArgumentException during the append
            // itself, before SQL is read.
            Assert.Throws<ArgumentException>(() => qb.AppendAggregate(Silver.Models.EditModel.Lookup.LookupAggregateFunction.Sum, "Qty", "Sum Qty"));
        }

        // Each function-table argument is its own literal (SilverQueryBuilder.cs:506), and the
        // table hint follows the argument list.
        [Fact]
        public void Select_FunctionTableList_SeparatesArguments()
        {
            SilverQueryBuilder qb = new SilverQueryBuilder("MSSQLSERVER");
            qb.AppendSelect("[Id]");
            qb.AppendFrom("[dbo].[fnOrders]");
            // In the default list form the argument list starts with NULL, and each value follows,
            // quoted with doubled apostrophes and separated by a comma and a space.
            qb.AppendFunctionTableParameter(new BusinessEntityProperty { Value = "a" });
            qb.AppendFunctionTableParameter(new BusinessEntityProperty { Value = "O'Neil" });

            // WITH(NOLOCK) comes after the closing parenthesis of the argument list.
            Assert.Equal("SELECT [Id] FROM [dbo].[fnOrders](NULL, 'a', 'O''Neil') WITH(NOLOCK)", qb.SQL);

            SilverQueryBuilder single = new SilverQueryBuilder("MSSQLSERVER");
            // In Single mode there is no leading NULL. The key value 7 is quoted as '7', the
            // property with no value gives '', and the arguments are separated by a bare comma.
            single.FunctionTableQueryType = FunctionTableQueryTypes.Single;
            single.AppendSelect("[Id]");
            single.AppendFrom("[dbo].[fnOrder]");
            single.AppendFunctionTableParameter(new BaseEntityProperty(new BaseEntityPropertyMapping { PrimaryKey = true }) { Value = 7 });
            single.AppendFunctionTableParameter(new BaseEntityProperty(new BaseEntityPropertyMapping()));

            Assert.Equal("SELECT [Id] FROM [dbo].[fnOrder]('7','') WITH(NOLOCK)", single.SQL);
        }
    }
}
