extern alias lib;
using System;
using System.Data;
using System.Data.SqlClient;
using lib::Edits;
using Xunit;

namespace Edits.Tests
{
    public class SqlServerTests
    {
        private UpdateDB db = new UpdateDB();

        private void Fill()
        {
            SqlConnection conn = new SqlConnection();
            Assert.Equal("", db.Execute("DELETE FROM Inquiries", ref conn));
            Assert.Equal("", db.Execute("INSERT INTO Inquiries (FirstName, LastName, InquiryID, Email, BuyCity) VALUES ('Ann', 'Lee', 7, 'ann@example.com', 'Reno')", ref conn));
            Assert.Equal("", db.Execute("INSERT INTO Inquiries (FirstName, InquiryID, CustomerNotes) VALUES ('Bob', 8, '  ')", ref conn));
        }

        [Fact]
        public void ExecuteThenGetDBValue()
        {
            Fill();
            Assert.Equal("Lee", db.GetDBValue("SELECT LastName FROM Inquiries WHERE InquiryID = 7"));
            Assert.Equal("2", db.GetDBValue("SELECT COUNT(*) FROM Inquiries"));
            Assert.Contains("no such table: Nowhere", db.GetDBValue("SELECT * FROM Nowhere"));
        }

        [Fact]
        public void OpenDataSetFillsBoth()
        {
            Fill();
            SqlConnection conn = new SqlConnection();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            Assert.Equal("", db.OpenConnection(ref conn));
            Assert.Equal("", db.OpenDataAdapter(ref da, "SELECT FirstName FROM Inquiries ORDER BY InquiryID", ref conn));
            Assert.Equal("", db.OpenDataSet(ref da, ref ds));
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            Assert.Equal("Bob", ds.Tables[0].Rows[1][0]);
        }

        [Fact]
        public void GetinquirySummarisesTheRow()
        {
            Fill();
            string nl = Environment.NewLine;
            // The date is today's, so the expected heading is built when the test runs; it begins
            // every summary, even for a missing row.
            string head = "AGENT REFERRAL INFORMATION" + nl + nl + "Spoke to on: " + DateTime.Today.ToShortDateString() + nl + "Interest Level: Very High" + nl;
            Assert.Equal(head + "First Name: Ann" + nl + "Last Name: Lee" + nl + "Email: ann@example.com" + nl + "ID: 7" + nl + "Buy City: Reno" + nl, db.getinquiry("7"));
            // Bob's LastName is NULL and his notes are only spaces, so neither line appears.
            Assert.Equal(head + "First Name: Bob" + nl + "ID: 8" + nl, db.getinquiry("8"));
            Assert.Equal(head, db.getinquiry("9"));
            // A row that does not exist and a null ID must both give only the heading.
            Assert.Equal(head, db.getinquiry(null));
        }

        [Fact]
        public void GetConnStringFollowsTheSetting()
        {
            Assert.Equal(db.GetAppSetting("ConnString"), db.GetConnString(false));
            Assert.StartsWith("Data Source=127.0.0.1,1433;", db.GetConnString(false));
        }
    }
}
