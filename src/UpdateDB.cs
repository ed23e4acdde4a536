/*
 * Works against a SQL Server database, and each open or execute step returns an empty string on
 * success and the exception text on failure. Reads start in GetDBValue or getinquiry and pass to
 * OpenDataAdapter, which opens the shared conn field when it is closed. They then pass to
 * OpenDataSet, which fills a DataSet. getinquiry turns one Inquiries row into a labelled text
 * report.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace Edits
{
    public class UpdateDB
    {
        /// <summary>
        /// Returns true at the first row of the first table whose afield text equals aval. It
        /// throws if there is no table or no such column.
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
        /// Returns the first column of the first row as text. Otherwise it returns error text, "No
        /// Tables", or an empty string when no row comes back.
        /// </summary>
        public string GetDBValue(string sql)
        {
            SqlDataAdapter da = new SqlDataAdapter();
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
        /// Builds a referral report for one inquiry: a title, a blank line, today's date and a
        /// fixed interest level, then one "label value" line for each non-blank column. Labels pair
        /// with columns by position, so label i describes column i of Inquiries. The table needs at
        /// least 43 columns; otherwise indexing throws and the message is returned. Columns past
        /// the 43rd are ignored.
        /// </summary>
        public string getinquiry(string id)
        {
            string[] fields = new string[] {"First Name:", "Last Name:", "Spouse Name:", "Current Address:", "Current City:", 
            "Current State:", "Current Zip:", "Primary Phone:", "Alternate Phone:", "Best Time to Call:", "Email:", "Customer Notes:", 
            "Source:","ID:","Created:", "Updated:", "Referral Date:", "Referred To:", "Close Status:", "Status:", "Assigned To:",
            "CloseDate:", "Close Info:", "Have Agent:", "Quality Desired:", "Quality Desired 2:", "Quality Desired 3:","Importance of Price:", 
            "Importance of Fast Close:", "Buy or Sell:", "Buy Price Range:", "Buy Property Type:", "Buy Neighborhood:", "Buy City:", 
            "Buy State:", "Buy Zip:", "Sell Price Range:", "Sell Property Type:", "Sell Neighborhood:", "Sell Address:", "Sell City:", 
            "Sell State:", "Sell Zip:"};
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            string o = "";
            string s="Select * from Inquiries where InquiryID = @id";

            o = OpenDataAdapter(ref da, s, ref conn);
            if (o.Length > 0) return o;
            // The parameter is added after the adapter is built and before the fill. A null id
            // becomes DBNull, which matches no row under SQL comparison, so the report is the
            // header alone.
            da.SelectCommand.Parameters.AddWithValue("@id", (object)id ?? DBNull.Value);
            
            o = OpenDataSet(ref da, ref ds);
            int ind = 0;
            if (o.Length > 0) return o;

            if (ds.Tables.Count <= 0) return "No Tables";

            string st = "AGENT REFERRAL INFORMATION" + Environment.NewLine + Environment.NewLine;
            st = st + "Spoke to on: " + DateTime.Now.Date.ToShortDateString() + Environment.NewLine;
            st = st + "Interest Level: Very High" + Environment.NewLine;

            try
            {
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataRow r = ds.Tables[0].Rows[0];
 
                    // Example: if column 0 holds "Pat" and column 1 holds only spaces, the report
                    // gains "First Name: Pat" and no Last Name line. DBNull values print as empty
                    // text, so the length check skips them too.
                    for (ind=0; ind <= fields.Length - 1; ind++)
                    {
                        if (r[ind] != null)
                        {
                            if (r[ind].ToString().Trim().Length > 0) st = st + fields[ind] + " " + r[ind].ToString().Trim() +Environment.NewLine;
                        }
                    }
                }
                // The adapter and DataSet are disposed on both the success path and the error
                // path.
                da.Dispose();
                ds.Dispose();
                return st;
           }
            catch (System.Exception ex)
            {
                da.Dispose();
                ds.Dispose();
                return ex.Message;
            }
        }

        /// <summary>
        /// True only when Convert.ToInt32 parses the text within Int32 range. "12" passes, "1.5"
        /// fails, and null converts to zero, so it passes.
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

        public string Execute(string queryString, ref SqlConnection conn)
        {
            try
            {
                // When the given connection is not open, a new one replaces the caller's through
                // ref. The using block below closes it after the statement runs, so the next call
                // opens afresh.
                if (conn.State != ConnectionState.Open)
                {
                    string o = OpenConnection(ref conn);
                    if (o.Length > 0) return o;
                }
                using (SqlConnection con = conn)
                {
                    SqlCommand cmd = new SqlCommand(queryString, conn);
                    cmd.ExecuteNonQuery();
                }
                return "";
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// A non-empty ConnString app setting wins. Otherwise a built-in string that uses Windows
        /// integrated security is returned.
        /// </summary>
        public string GetConnString(bool verifyfile)
        {
            try
            {
                string cs = GetAppSetting("ConnString");
                if (cs.Length > 0) return cs;
                return "Data Source=sqlhost.example\\SQL2008R286;Initial Catalog=UEL;Trusted_Connection=True;";
            }
            catch (System.Exception ex)
            {
                string m = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// A missing key and a read error both give an empty string.
        /// </summary>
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

        public string OpenDataAdapter(ref SqlDataAdapter da, string strSelect, ref SqlConnection conn)
        {
            try
            {
                if (conn.State != ConnectionState.Open)
                {
                    string o = OpenConnection(ref conn);
                    if (o.Length > 0) return o;
                }
                da = new SqlDataAdapter(strSelect, conn);
                return "";
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }

        public string OpenConnection(ref SqlConnection conn)
        {
            try
            {
                string ConnString = GetConnString(false);
                conn = new SqlConnection(ConnString);
                conn.Open();
                return "";
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }

        public string OpenDataSet(ref SqlDataAdapter da, ref DataSet ds)
        {
            try
            {
                SqlCommandBuilder cb = new SqlCommandBuilder(da);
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

        /// <summary>
        /// Shared by GetDBValue and getinquiry. It starts unopened, and OpenDataAdapter replaces it
        /// with the opened connection, which later calls reuse while it stays open.
        /// </summary>
        private SqlConnection conn = new SqlConnection();
    }
}
