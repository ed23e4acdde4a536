/*
 * Checks DbOLe through the OleDb types reached by the lib alias. Each data test first rebuilds the
 * Agents table through Fill, then reads it back either as a single value or through the
 * connection, adapter and data-set chain. The tests expect an empty string from each call on
 * success. The last test checks which folder GetConnString puts in Data Source.
 */
extern alias lib;
using System;
using System.Data;
using System.IO;
using lib::System.Data.OleDb;
using lib::Edits;
using Xunit;

namespace Edits.Tests
{
    public class AccessTests
    {
        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own DbOLe.
        /// </summary>
        private DbOLe db = new DbOLe();

        private void Fill()
        {
            OleDbConnection conn = new OleDbConnection();
            // IF EXISTS lets Fill succeed whether or not the table is already there, so each test
            // starts from exactly the two rows.
            Assert.Equal("", db.Execute("DROP TABLE IF EXISTS Agents", ref conn));
            Assert.Equal("", db.Execute("CREATE TABLE Agents (Name varchar(50), City varchar(50))", ref conn));
            Assert.Equal("", db.Execute("INSERT INTO Agents VALUES ('Ann', 'Reno')", ref conn));
            Assert.Equal("", db.Execute("INSERT INTO Agents VALUES ('Bob', 'Elko')", ref conn));
        }

        [Fact]
        public void ExecuteThenGetDBValue()
        {
            Fill();
            Assert.Equal("Elko", db.GetDBValue("SELECT City FROM Agents WHERE Name = 'Bob'"));
            // A query that matches no row must give an empty string, and a failing one must give
            // the error text in place of a value.
            Assert.Equal("", db.GetDBValue("SELECT City FROM Agents WHERE Name = 'Cy'"));
            Assert.Contains("no such table", db.GetDBValue("SELECT City FROM Nowhere"));
        }

        [Fact]
        public void OpenDataSetFillsBothRows()
        {
            Fill();
            OleDbConnection conn = new OleDbConnection();
            OleDbDataAdapter da = new OleDbDataAdapter();
            DataSet ds = new DataSet();
            Assert.Equal("", db.OpenConnection(ref conn));
            Assert.Equal("", db.OpenDataAdapter(ref da, "SELECT Name FROM Agents ORDER BY Name", ref conn));
            Assert.Equal("", db.OpenDataSet(ref da, ref ds));
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            // ORDER BY Name puts Ann first, so Bob is at index 1.
            Assert.Equal("Bob", ds.Tables[0].Rows[1][0]);
        }

        [Fact]
        public void GetConnStringNamesTheFileBesideBin()
        {
            string dir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));
            Assert.Contains("Data Source=" + dir + "\\UEL.accdb;", db.GetConnString(false));

            // Installed under a folder whose name holds "bin" too.
            dir = Path.Combine(Path.GetTempPath(), "Robin", "App");
            string bin = Path.Combine(dir, "bin", "Debug") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(bin);
            // Both assemblies are copied so the new domain, based in the copy folder, can load
            // DbOLe and the callback class from there.
            foreach (string f in new[] { "Edits.dll", "Edits.Tests.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f), bin + f, true);
            AppDomain domain = AppDomain.CreateDomain("Robin", null, new AppDomainSetup { ApplicationBase = bin });
            // The callback runs inside the other domain, so it hands its result back through
            // SetData and GetData.
            domain.DoCallBack(ConnStringInDomain);
            Assert.Contains("Data Source=" + dir + "\\UEL.accdb;", (string)domain.GetData("ConnString"));
            AppDomain.Unload(domain);
        }

        private static void ConnStringInDomain()
        {
            AppDomain.CurrentDomain.SetData("ConnString", new DbOLe().GetConnString(false));
        }
    }
}
