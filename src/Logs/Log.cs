/*
 * Gives DataTable helpers and plain-text file logging. SetColumnsOrder lays out a table's columns
 * in the order of the names listed in another table's name column. GetColumnName fills a DataSet
 * from SQL text run on the sqlConStringMax connection. Log appends entries in one of two ways:
 * CreateLog writes to one file per day directly under the logpath folder, and LogAudit writes to
 * audit or exception files in the year/month/day folders that CreateDirectory builds under it.
 */
using System;
using System.Linq;
using System.IO;
using System.Web;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;


namespace CaltaRio.Logs
{
    public static class DataTableExtension
    {
        /// <summary>
        /// Row i of columnNames puts the named column at position i, first adding it as a new
        /// column if it is absent. Example: columns A,B,C with names B,A gives B,A,C, and with
        /// names D,A gives D,A,B,C. Columns that are not named keep their relative order after the
        /// named ones.
        /// </summary>
        public static DataTable SetColumnsOrder(this DataTable dtbl, DataTable columnNames)
        {

            foreach (DataRow column in columnNames.Rows)
            {
                if (!dtbl.Columns.Contains(column["name"].ToString()))
                {
                    dtbl.Columns.Add(column["name"].ToString());
                }
                dtbl.Columns[column["name"].ToString()].SetOrdinal(columnNames.Rows.IndexOf(column));
            }
            return dtbl;
        }
        /// <summary>
        /// Text is run exactly as given as command text. Fill opens the closed connection and
        /// closes it again, and each result set becomes one table in the DataSet.
        /// </summary>
        public static DataSet GetColumnName(string Text)
        {
            SqlCommand cmd = new SqlCommand(Text);
            SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["sqlConStringMax"].ConnectionString);
            cmd.CommandType = CommandType.Text;
            cmd.Connection = con;

            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            sda.Fill(ds);
            return ds;

        }
    }

    public class Log
    {
        /// <summary>
        /// Writes a separator, a Log Entry line with the current time, then the message. AppendText
        /// creates the day's file if it is missing but not the folder, and write failures are
        /// caught and dropped.
        /// </summary>
        public void CreateLog(string logMessage)
        {
            // This is read before the try, so a missing logpath key throws to the caller.
            string LogDirectory = System.Configuration.ConfigurationManager.AppSettings["logpath"].ToString();
            try
            {
                string logPrefix = "SydaTor";
                string date = DateTime.Now.Date.ToString("yyyyMMdd");
                string logFileName = logPrefix + date;
                FileInfo file = new FileInfo(LogDirectory + "\\" + logFileName + ".txt");
                using (StreamWriter write = file.AppendText())
                {
                    write.Write("\r\n\n" + "---------------------------------------------------------------" + "\n\n" + "Log Entry : ");
                    write.Write(DateTime.Now.ToString() + " - " + "\r\n" + "-------------------------------------------------------------" + "\n" + logMessage);
                }
            }
            catch (Exception ex)
            {
                string Excep = ex.ToString();
            }
        }
        #region Directory Creation
        /// <summary>
        /// Returns logpath\year\month\day with month and day lacking leading zeros, so the third of
        /// May ends in \5\3. On any failure it returns an empty string.
        /// </summary>
        private static string CreateDirectory()
        {
            try
            {
                string SLog = System.Configuration.ConfigurationManager.AppSettings["logpath"].ToString();
                // One reading of the clock, so the folders made and the path returned name the same day.
                DateTime dtNow = DateTime.Now;
                if (!Directory.Exists(SLog))
                {
                    Directory.CreateDirectory(SLog);
                }

                if (!Directory.Exists(SLog + @"\" + dtNow.Year.ToString()))
                {
                    Directory.CreateDirectory(SLog + @"\" + dtNow.Year.ToString());
                }
                if (!Directory.Exists(SLog + @"\" + dtNow.Year.ToString() + @"\" + dtNow.Month.ToString()))
                {
                    Directory.CreateDirectory(SLog + @"\" + dtNow.Year.ToString() + @"\" + dtNow.Month.ToString());
                }
                if (!Directory.Exists(SLog + @"\" + dtNow.Year.ToString() + @"\" + dtNow.Month.ToString() + @"\" + dtNow.Day.ToString()))
                {
                    Directory.CreateDirectory(SLog + @"\" + dtNow.Year.ToString() + @"\" + dtNow.Month.ToString() + @"\" + dtNow.Day.ToString());
                }
                return SLog + @"\" + dtNow.Year.ToString() + @"\" + dtNow.Month.ToString() + @"\" + dtNow.Day.ToString();
            }
            catch (Exception ex)
            {
                ex.ToString();
                return string.Empty;
            }
        }
        #endregion

        #region Log - Start
        public void LogAudit(string logMessage, string fileName, int iType)
        {
            try
            {
                string filePath = string.Empty;                
                // iType 1 selects the audit file and any other value selects the exception file.
                // CreateDirectory runs on every write, so entries follow the current day's folder.
                if (iType == 1)
                    filePath = CreateDirectory() + "\\RalleLin_Audit_" + fileName + ".log";
                else
                    filePath = CreateDirectory() + "\\RalleLin_Exception_" + fileName + ".log";                
                using (StreamWriter w = new StreamWriter(filePath, true))
                {
                    w.WriteLine(" Date : " + DateTime.Now.ToString() + Environment.NewLine + "Message : " + logMessage);
                    w.WriteLine(Environment.NewLine + "--------------------------------------------------------------------------------" + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
        #endregion Log - Start
    }

}
