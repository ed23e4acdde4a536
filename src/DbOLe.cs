/*
 * Queries and updates an Access database file through OLE DB, and turns each failure into returned
 * text instead of an exception. A read starts in GetDBValue and passes to OpenDataAdapter, which
 * opens the shared connection through OpenConnection and GetConnString when it is closed. It then
 * passes to OpenDataSet, which fills a DataSet. The open and execute methods return an empty
 * string on success, so callers check the result's length before each next step.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Data.OleDb;

namespace Edits
{
    class DbOLe
    {
        public DbOLe()
        { }
        /// <summary>
        /// Scans the first table row by row and compares each row's afield value, as text, with
        /// aval exactly. The DataSet needs at least one table and a column named afield, or
        /// indexing throws.
        /// </summary>
        private Boolean DoesRecExist(DataSet ds, string afield, string aval)
        {
            for (int i = 0; i <= ds.Tables[0].Rows.Count - 1; i++)
            {
                DataRow r = ds.Tables[0].Rows[i];
                if (r[afield].ToString() == aval) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first column of the first row as text. Failures also come back as text: the
        /// error message from opening or filling, or "No Tables". An empty string means either that
        /// no row came back or that the value was empty.
        /// </summary>
        public string GetDBValue(string sql)
        {
            OleDbDataAdapter da = new OleDbDataAdapter();
            DataSet ds = new DataSet();
            string o = "";

            o = OpenDataAdapter(ref da, sql, ref conn);
            if (o.Length > 0) return o;

            o = OpenDataSet(ref da, ref ds);
            if (o.Length > 0) return o;

            if (ds.Tables.Count <= 0) return "No Tables";

            try
            {
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataRow r = ds.Tables[0].Rows[0];
                    return r[0].ToString();
                }
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
            return "";
        }

        /// <summary>
        /// True only when Convert.ToInt32 succeeds. "42" passes, while "4.2" and "3000000000"
        /// (overflow) fail. A null string converts to zero, so it counts as numeric.
        /// </summary>
        private bool IsNumeric(string val)
        {
            try
            {
                Convert.ToInt32(val);
                return true;
            }
            catch
            { return false; }
        }

        public string Execute(string queryString, ref OleDbConnection conn)
        {
            try
            {
                if (conn.State != ConnectionState.Open)
                {
                    string o = OpenConnection(ref conn);
                    if (o.Length > 0) return o;
                }
                // Disposing here closes the caller's connection after the statement runs, so the
                // next call finds it not open and opens a new one.
                using (OleDbConnection con = conn)
                {
                    OleDbCommand cmd = new OleDbCommand(queryString, conn);
                    cmd.ExecuteNonQuery();
                }
                return "";
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }

        private OleDbConnection conn = new OleDbConnection();

        /// <summary>
        /// Trims the path back to the folder that holds the last "bin" folder. For example,
        /// "C:\App\bin\Debug\" becomes "C:\App". The path is unchanged if there is no "bin"
        /// folder or it is at the very start.
        /// </summary>
        private string getpath()
        {
            string curdir = AppDomain.CurrentDomain.BaseDirectory;
            // The separators on both sides mean only a whole folder named bin matches, not one
            // such as binary.
            int ind = curdir.LastIndexOf(System.IO.Path.DirectorySeparatorChar + "bin" + System.IO.Path.DirectorySeparatorChar);
            if (ind > 0) curdir = curdir.Substring(0, ind);
            return curdir;
        }

        public string GetConnString(bool verifyfile)
        {
            try
            {
                string dbfile = getpath() + "\\UEL.accdb";
                string ConnString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + dbfile + ";Persist Security Info=False; Jet OLEDB:Database Password=<DATABASE_PASSWORD>;";
                return ConnString;
            }
            catch (System.Exception ex)
            {
                string m = ex.Message;
                return "";
            }
        }

        public string GetAppSetting(string appsetting)
        {
            try
            {
                return System.Configuration.ConfigurationManager.AppSettings[appsetting] ?? "";
            }
            catch (System.Exception ex)
            {
                string m = ex.Message;
                return "";
            }
        }

        public string OpenDataAdapter(ref OleDbDataAdapter da, string strSelect, ref OleDbConnection conn)
        {
            try
            {
                if (conn.State != ConnectionState.Open)
                {
                    string o = OpenConnection(ref conn);
                    if (o.Length > 0) return o;
                }
                // Nothing is queried yet; OpenDataSet runs the select when it fills.
                da = new OleDbDataAdapter(strSelect, conn);
                return "";
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }

        public string OpenConnection(ref OleDbConnection conn)
        {
            try
            {
                string ConnString = GetConnString(false);
                conn = new OleDbConnection(ConnString);
                conn.Open();
                return "";
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }

        public string OpenDataSet(ref OleDbDataAdapter da, ref DataSet ds)
        {
            try
            {
                // The builder quotes names in square brackets in any insert, update or delete
                // commands it generates for this adapter. Fill itself only runs the select.
                OleDbCommandBuilder cb = new OleDbCommandBuilder(da);
                cb.QuotePrefix = "[";
                cb.QuoteSuffix = "]";
                da.Fill(ds);
                return "";
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
