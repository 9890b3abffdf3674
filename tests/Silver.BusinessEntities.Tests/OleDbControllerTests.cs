/*
 * Tests SilverOleDBController on an empty temp file: CreateTable makes a table that a plain
 * OleDbConnection can write and read, and a second create of it returns false with an error.
 * ValidateDatabaseServer returns true for an existing file and false for a missing one, with an
 * error that names it.
 */
using System;
using System.Data.OleDb;
using System.IO;
using Xunit;

namespace Silver.BusinessEntities.Tests
{
    public class OleDbControllerTests
    {
        [Fact]
        public void CreateTable_MakesATableInANewDatabase()
        {
            string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            // A new file name for each run keeps runs apart, and the file is created empty before
            // use.
            File.WriteAllBytes(database, new byte[0]);
            string connectionString = "Provider=SQLOLEDB;Data Source=" + database + ";Initial Catalog=Test";
            SilverOleDBController controller = new SilverOleDBController();

            Assert.True(controller.CreateTable("Item", "[ID] int, [Name] nvarchar(50)", connectionString));

            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                new OleDbCommand("INSERT INTO [Item] ([ID], [Name]) VALUES (1, N'One')", connection).ExecuteNonQuery();
                Assert.Equal("One", new OleDbCommand("SELECT TOP 1 [Name] FROM [Item] WITH(NOLOCK)", connection).ExecuteScalar());
            }
            // The table already exists, so this create fails and the controller records an error.
            Assert.False(controller.CreateTable("Item", "[ID] int", connectionString));
            Assert.Contains("Error creating table", controller.Errors[0].Message);
        }

        [Fact]
        public void ValidateDatabaseServer_AnswersWhetherTheServerIsThere()
        {
            string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            File.WriteAllBytes(database, new byte[0]);
            SilverOleDBController controller = new SilverOleDBController();

            Assert.True(controller.ValidateDatabaseServer(database, "MSSQLSERVER"));
            Assert.Empty(controller.Errors);
            // The first call leaves Errors empty, so Errors[0] can only come from this failed
            // call.
            Assert.False(controller.ValidateDatabaseServer(database + ".missing", "MSSQLSERVER"));
            Assert.Contains(database + ".missing", controller.Errors[0].Message);
        }
    }
}
