/*
 * Walks through both data layers of the Edits library. It rebuilds an Agents table through DbOLe
 * and prints two cities read back with GetDBValue. It then adds two Inquiries rows through
 * UpdateDB and prints the summary that getinquiry builds for each ID. If a path is given as the
 * first argument, it finally hands that path to Word.loadit.
 */
extern alias lib;
using System;
using System.Data.SqlClient;
using lib::System.Data.OleDb;
using lib::Edits;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            DbOLe access = new DbOLe();
            OleDbConnection oconn = new OleDbConnection();
            // The connection is passed by ref, so Execute can open or replace it and the next call
            // gets that same variable back; the text Execute returns is not checked here.
            access.Execute("DROP TABLE Agents", ref oconn);
            access.Execute("CREATE TABLE Agents (Name varchar(50), City varchar(50))", ref oconn);
            access.Execute("INSERT INTO Agents VALUES ('Ann', 'Reno')", ref oconn);
            access.Execute("INSERT INTO Agents VALUES ('Bob', 'Elko')", ref oconn);
            Console.WriteLine("Ann's city: " + access.GetDBValue("SELECT City FROM Agents WHERE Name = 'Ann'"));
            Console.WriteLine("Bob's city: " + access.GetDBValue("SELECT City FROM Agents WHERE Name = 'Bob'"));

            UpdateDB sql = new UpdateDB();
            SqlConnection conn = new SqlConnection();
            // The two rows set different optional columns (phone and BuyCity for Ann, SellCity for
            // Bob), so the two printed summaries list different lines.
            sql.Execute("INSERT INTO Inquiries (FirstName, LastName, InquiryID, PrimaryPhone, BuyCity) VALUES ('Ann', 'Lee', 1, '555-0101', 'Reno')", ref conn);
            sql.Execute("INSERT INTO Inquiries (FirstName, LastName, InquiryID, SellCity) VALUES ('Bob', 'Ray', 2, 'Elko')", ref conn);
            Console.WriteLine(sql.getinquiry("1"));
            Console.WriteLine(sql.getinquiry("2"));

            if (args.Length > 0) new Word().loadit(args[0]);
        }
    }
}
