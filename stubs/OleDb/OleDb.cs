// Stand-in for the Access OLE DB provider (System.Data.OleDb with ACE 12.0), which Mono lacks.
// Only the members that src/DbOLe.cs calls; the work is done on an SQLite file through
// Mono.Data.Sqlite. The Data Source (a Windows path) names that file; Provider and password
// are not used.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection sqlite = new SqliteConnection();

        public OleDbConnection()
        { }

        public OleDbConnection(string connstring)
        {
            DbConnectionStringBuilder b = new DbConnectionStringBuilder();
            b.ConnectionString = connstring;
            SqliteConnectionStringBuilder sb = new SqliteConnectionStringBuilder();
            sb.DataSource = b["Data Source"].ToString().Replace('\\', '/');
            sqlite.ConnectionString = sb.ConnectionString;
        }

        public ConnectionState State
        {
            get { return sqlite.State; }
        }

        public void Open()
        {
            sqlite.Open();
        }

        public void Dispose()
        {
            sqlite.Dispose();
        }
    }

    public class OleDbCommand
    {
        private SqliteCommand cmd;

        public OleDbCommand(string sql, OleDbConnection conn)
        {
            cmd = new SqliteCommand(sql, conn.sqlite);
        }

        public int ExecuteNonQuery()
        {
            return cmd.ExecuteNonQuery();
        }
    }

    public class OleDbDataAdapter
    {
        private SqliteDataAdapter da = new SqliteDataAdapter();

        public OleDbDataAdapter()
        { }

        public OleDbDataAdapter(string sql, OleDbConnection conn)
        {
            da = new SqliteDataAdapter(sql, conn.sqlite);
        }

        public int Fill(DataSet ds)
        {
            return da.Fill(ds);
        }
    }

    public class OleDbCommandBuilder
    {
        public OleDbCommandBuilder(OleDbDataAdapter da)
        { }

        public string QuotePrefix { get; set; }

        public string QuoteSuffix { get; set; }
    }
}
