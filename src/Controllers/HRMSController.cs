/*
 * Exposes an ASP.NET Web API controller for an HR system in which each action maps one HTTP
 * request onto one SQL Server stored procedure and returns the outcome as JSON. Read actions build
 * a command on the shared cmdData field and attach it to the shared conn connection, then let a
 * SqlDataAdapter fill a DataTable or DataSet. Write actions instead open their own connection in a
 * using block and return the integer the procedure leaves in an @iResult output parameter. The
 * leave, chat summary and notification actions first turn lists from the request into DataTables
 * sent as table-valued parameters. PostLeaveApp also writes uploaded files to disk once the
 * database save succeeds.
 */
using CaltaRio.Logs;
using CaltaRio.Models;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Configuration;
using Newtonsoft.Json;

namespace CaltaRio.Controllers
{
    /// <summary>
    /// Web API constructs a new controller instance for each request, so the fields below hold
    /// state for one request and are overwritten by whichever action runs.
    /// </summary>
    public class HRMSController : ApiController
    {
        /// <summary>
        /// Receives full exception text; UserLogin1 writes to it from its catch block.
        /// </summary>
        Log log = new Log();

        /// <summary>
        /// Read actions replace this with a fresh SqlCommand on every call and then bind it to
        /// conn.
        /// </summary>
        public SqlCommand cmdData = new SqlCommand();
        /// <summary>
        /// The connection string is read when the controller is constructed, so a missing
        /// sqlConString entry throws before any action runs. Read actions never open this
        /// connection themselves, because SqlDataAdapter.Fill opens a closed connection and closes
        /// it again after filling. UpdateNotification is the exception and opens it explicitly.
        /// </summary>
        public SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["sqlConString"].ConnectionString);
        /// <summary>
        /// Each read action replaces the adapter, passing the current cmdData to its constructor,
        /// so Fill runs that command's procedure.
        /// </summary>
        public SqlDataAdapter dataAdapter = new SqlDataAdapter();

        /// <summary>
        /// Holds the result of single-table reads. PostLeaveApp, ChatSummary and GetNotification
        /// declare a local dt that shadows this field.
        /// </summary>
        DataTable dt = new DataTable();
        /// <summary>
        /// Holds multi-table results, so every result set a procedure returns is kept.
        /// </summary>
        DataSet ds = new DataSet();

        /// <summary>
        /// Parsed once per controller instance; a missing key or a non-integer value throws while
        /// the controller is being built.
        /// </summary>
        public int AuditEnabled = Convert.ToInt32(ConfigurationManager.AppSettings["AuditEnabled"].ToString());
        /// <summary>
        /// The same connection string as conn. Write actions use it to open a dedicated connection
        /// that their using blocks close and dispose.
        /// </summary>
        public string strConnection = ConfigurationManager.ConnectionStrings["sqlConString"].ConnectionString;
        /// <summary>
        /// Set by UserLogin1 on every path before it is returned.
        /// </summary>
        HttpResponseMessage responseMsg;
        /// <summary>
        /// Envelope carrying Status, MessageDescription and ResultData, used by UserLogin1 to
        /// return its outcome.
        /// </summary>
        APIResponse response = new APIResponse();

        /// <summary>
        /// Runs the login procedure and returns the raw rows, which the formatter serializes as a
        /// JSON array of row objects. An unmatched login still returns HTTP 200 with an empty
        /// array, so callers must check the row count.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Login" })]
        [HttpPost, Route("CaltaRio/UserLogin")]
        public IHttpActionResult UserLogin([FromBody] Login obj)
        {
            try
            {
                // For stored procedures SqlClient binds parameters by name, so the order of the
                // AddWithValue calls does not matter.
                cmdData = new SqlCommand("xsp_s_UserLogin");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@sLoginName", obj.sLoginName);
                cmdData.Parameters.AddWithValue("@sPassword", obj.sPassword);
                cmdData.Parameters.AddWithValue("@iType", obj.iType);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                // Fill opens conn, runs the procedure, loads the first result set into dt and
                // closes conn again.
                dataAdapter.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    response.ResultData = JsonConvert.SerializeObject(dt, Formatting.None);
                }
                return Ok(dt);
            }
            catch (Exception ex)
            {
                // The raw exception message goes to the client with status 500.
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Calls the same procedure as UserLogin but wraps the rows in an APIResponse. Clients tell
        /// outcomes apart by Status: "Success" with rows, "Failure" with no rows, both as HTTP 200,
        /// and "Error" with HTTP 500.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Login" })]
        [HttpPost, Route("CaltaRio/UserLogin1")]
        public HttpResponseMessage UserLogin1([FromBody] Login obj)
        {
            try
            {
                cmdData = new SqlCommand("xsp_s_UserLogin");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@sLoginName", obj.sLoginName);
                cmdData.Parameters.AddWithValue("@sPassword", obj.sPassword);
                cmdData.Parameters.AddWithValue("@iType", obj.iType);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                dataAdapter.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    // ResultData is a JSON string nested inside the JSON envelope, so the client
                    // must parse it a second time. For example, one matching row arrives as a
                    // string holding an array of one object.
                    response.ResultData = JsonConvert.SerializeObject(dt);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                else
                {
                    // Getting no row back counts as bad credentials. ResultData then holds the
                    // serialized empty table, the string "[]".
                    response.Status = "Failure";
                    response.MessageDescription = "Incorrect Username or Password";
                    response.ResultData = JsonConvert.SerializeObject(dt);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                return responseMsg;
            }
            catch (Exception ex)
            {
                // Unlike the other actions, the client receives a fixed message here, while the
                // full exception text goes to the log.
                response.Status = "Error";
                response.MessageDescription = "An error occurred while processing the request.";
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);
                // The entry is the controller class name, a newline, "Method: " with the routed
                // action name (UserLogin1), another newline and ex.ToString(), which includes the
                // stack trace.
                log.CreateLog(GetType().Name + "\nMethod: " + ControllerContext.RouteData.Values["action"] + "\n" + ex.ToString());
                return responseMsg;
            }
        }

        /// <summary>
        /// Passes the user id and type to the procedure and returns its first result set as an
        /// array of row objects; the array is empty when nothing matches.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Masters" })]
        [HttpGet, Route("CaltaRio/GetEmployeeDetails")]
        public IHttpActionResult GetEmployeeDetails(int iUserId,int iType)
        {
            try
            {
                cmdData = new SqlCommand("xsp_m_GetEmployeeDetails");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iType", iType);
                cmdData.Parameters.AddWithValue("@iUserId", iUserId);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                dataAdapter.Fill(dt);

                return Ok(dt);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [SwaggerOperation(Tags = new[] { "Masters" })]
        [HttpPost, Route("CaltaRio/PostPublicHolidays")]
        public IHttpActionResult PostPublicHolidays([FromBody] PublicHoliday obj)
        {
            int i = 0;
            try
            {
                // Explicit SqlDbType values fix the SQL types instead of letting them be inferred.
                // sDate travels as VarChar, so the procedure decides how the date text is
                // interpreted.
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sName", Value = obj.sName},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sDate", Value = obj.sDate},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iUser", Value = obj.iUser}
                };

                // A dedicated connection that is closed and disposed when the using block exits,
                // including when ExecuteNonQuery throws.
                using (SqlConnection con = new SqlConnection(strConnection))
                {
                    using (SqlCommand cmd = new SqlCommand("xSp_m_PHolidays", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        for (int j = 0; j < param.Count(); j++)
                        {
                            cmd.Parameters.Add(param[j]);
                        }
                        // Added after the inputs; because stored procedure parameters bind by
                        // name, its position has no effect.
                        cmd.Parameters.Add("@iResult", System.Data.SqlDbType.Int);
                        cmd.Parameters["@iResult"].Direction = ParameterDirection.Output;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        // The unboxing cast requires the procedure to assign @iResult. If it stays
                        // NULL the value is DBNull, the cast throws, and the catch turns that into
                        // a 500 response.
                        i = (int)cmd.Parameters["@iResult"].Value;
                    }
                }
                return Ok(i);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Filters holidays by an integer year together with the user id and type, and returns the
        /// first result set.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Masters" })]
        [HttpGet, Route("CaltaRio/GetPublicHolidays")]
        public IHttpActionResult GetPublicHolidays(int iYear, int iUserId,int iType)
        {
            try
            {
                cmdData = new SqlCommand("xsp_m_GetPHolidays");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iYear", iYear);
                cmdData.Parameters.AddWithValue("@iType", iType);
                cmdData.Parameters.AddWithValue("@iUserId", iUserId);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                dataAdapter.Fill(dt);

                return Ok(dt);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Both dates are passed as the raw query-string text, so their format must be one the
        /// procedure can read.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Masters" })]
        [HttpGet, Route("CaltaRio/GetPublicHolidays_Date")]
        public IHttpActionResult GetPublicHolidays_Date(String sFDate, String sTDate, int iUserId,int iType)
        {
            try
            {
                cmdData = new SqlCommand("xsp_m_GetPHolidays_Date");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@sFDate", sFDate);
                cmdData.Parameters.AddWithValue("@sTDate", sTDate);
                cmdData.Parameters.AddWithValue("@iType", iType);
                cmdData.Parameters.AddWithValue("@iUserId", iUserId);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                dataAdapter.Fill(dt);

                return Ok(dt);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [SwaggerOperation(Tags = new[] { "Masters" })]
        [HttpGet, Route("CaltaRio/GetWeeklyOff")]
        public IHttpActionResult GetWeeklyOff(int iUserId, int iType)
        {
            try
            {
                // Returns the rows of xSp_c_GetWeeklyOff as a JSON array.
                cmdData = new SqlCommand("xSp_c_GetWeeklyOff");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                dataAdapter.Fill(dt);

                return Ok(dt);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [SwaggerOperation(Tags = new[] { "Masters" })]
        [HttpGet, Route("CaltaRio/GetLeaveType")]
        public IHttpActionResult GetLeaveType(int iUserId, int iType)
        {
            try
            {
                // Returns the leave type rows for the given user and type as a JSON array.
                cmdData = new SqlCommand("xsp_m_GetLeaveType");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iType", iType);
                cmdData.Parameters.AddWithValue("@iUserId", iUserId);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                dataAdapter.Fill(dt);

                return Ok(dt);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Reads a multipart form rather than a bound model, so the JSON leave application and its
        /// attachments arrive in one request. The header and its day rows are saved in one
        /// procedure call, and the files are then stored under a folder named after the returned
        /// id.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Transactions" })]
        [HttpPost, Route("CaltaRio/PostLeaveApp")]
        public IHttpActionResult PostLeaveApp()
        {
            try
            {
                int i = 0;
                // Goes to the ASP.NET request directly because Web API parameter binding does not
                // expose posted files. Form[0] must be the first form field and must hold the JSON
                // text, so field order matters; a form with no fields throws here and produces a
                // 500.
                HttpRequest httpRequest = HttpContext.Current.Request;
                string json = httpRequest.Form[0];

                // obj.Body must not be null, or the foreach below throws and the request ends with
                // a 500.
                LeaveApplication obj = JsonConvert.DeserializeObject<LeaveApplication>(json);

                // The column names, types and order must match the
                // [dbo].[type_t_LeaveApplicationDetails] table type, because table-valued
                // parameter rows are matched to its columns by position.
                DataTable dt = new DataTable();
                dt.Columns.Add("sDate", typeof(string));
                dt.Columns.Add("iHalfDay", typeof(int));
                dt.Columns.Add("iType", typeof(int));

                // Adds one row per leave day. For example, a Body with two days, one full
                // (iHalfDay 0) and one half (iHalfDay 1), becomes two rows.
                foreach (LeaveApplicationDetails detail in obj.Body)
                {
                    dt.Rows.Add(detail.sDate, detail.iHalfDay, detail.iType);
                }

                // @fNoOfDays is sent as Float, so fractional totals such as 1.5 pass through. The
                // whole detail table travels as one structured parameter.
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iTransId", Value = obj.iTransId},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iEmployee", Value = obj.iEmployee},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iLeaveType", Value = obj.iLeaveType},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sReason", Value = obj.sReason},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sFromDate", Value = obj.sFromDate},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sToDate", Value = obj.sToDate},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Float, Direction = System.Data.ParameterDirection.Input, ParameterName = "@fNoOfDays", Value = obj.fNoOfDays},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sTelephone", Value = obj.sTelephone},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sMob", Value = obj.sMob},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sEmail", Value = obj.sEmail},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sFileName", Value = obj.sFileName},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iUser", Value = obj.iUser},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Structured, Direction = System.Data.ParameterDirection.Input, ParameterName = "@type_t_LeaveApplicationDetails", TypeName = "[dbo].[type_t_LeaveApplicationDetails]", Value = dt}

                };

                // Stays empty unless files are saved.
                string sSubDir = "";

                using (SqlConnection con = new SqlConnection(strConnection))
                {
                    using (SqlCommand cmd = new SqlCommand("xsp_t_LeaveApplication", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        for (int j = 0; j < param.Count(); j++)
                        {
                            cmd.Parameters.Add(param[j]);
                        }
                        cmd.Parameters.Add("@iResult", System.Data.SqlDbType.Int);
                        cmd.Parameters["@iResult"].Direction = ParameterDirection.Output;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        i = (int)cmd.Parameters["@iResult"].Value;
                    }
                }
                // Files are written only when the procedure reports a positive id, so a rejected
                // save leaves nothing on disk. The same id names the leaf folder.
                if (i > 0)
                {
                    if (httpRequest.Files.Count > 0)
                    {
                        // A new application (iTransId 0) files under today's server date, while an
                        // edit places its files under the date of the original creation.
                        if (obj.iTransId == 0)
                        {
                            // Month and day are not zero-padded, so the seventh day of the third
                            // month gives the segments <year>\3\7.
                            sSubDir = DateTime.Now.Year.ToString() + "\\" + DateTime.Now.Month.ToString() + "\\" + DateTime.Now.Day.ToString();
                        }
                        else
                        {
                            // Convert.ToDateTime parses CreatedDate using the server's current
                            // culture. An unparseable value throws here, after the database row
                            // has already been saved, so the client gets a 500 even though the
                            // save went through.
                            sSubDir = Convert.ToDateTime(obj.CreatedDate).Year.ToString() + "\\" + Convert.ToDateTime(obj.CreatedDate).Month.ToString() + "\\" + Convert.ToDateTime(obj.CreatedDate).Day.ToString();
                        }

                        // The result has the form Imgpath\<year>\<month>\<day>\<id>\. For example,
                        // id 42 on the seventh day of the third month ends in \3\7\42\. A missing
                        // Imgpath setting throws at this point.
                        var outputdirectory = ConfigurationManager.AppSettings["Imgpath"].ToString()+ "\\" + sSubDir + "\\" + i + "\\";
                        // Directory.CreateDirectory creates every missing level of the path, not
                        // just the last one.
                        if (!Directory.Exists(outputdirectory))
                        {
                            Directory.CreateDirectory(outputdirectory);
                        }
                        for (var i1 = 0; i1 < httpRequest.Files.Count; i1++)
                        {
                            var uploadFile = httpRequest.Files[i1];
                            // A file input that was left empty posts an entry with an empty
                            // FileName, which is skipped here.
                            if (uploadFile.FileName != "")
                            {
                                // Path.GetFileName strips any directory part the client sent, so
                                // only the bare name is joined to the output folder.
                                string sFileName = outputdirectory + Path.GetFileName(uploadFile.FileName);
                                uploadFile.SaveAs(sFileName);
                            }
                        }
                    }
                }
                // Returns the procedure's result whether or not any files were attached.
                return Ok(i);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [SwaggerOperation(Tags = new[] { "Masters" })]
        [HttpDelete, Route("CaltaRio/DeletePublicHolidays")]
        public IHttpActionResult DeletePublicHolidays(int iDate,int iUser, int iType)
        {
            int i = 0;
            try
            {
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iDate", Value = iDate},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iUser", Value = iUser}
                };

                using (SqlConnection con = new SqlConnection(strConnection))
                {
                    using (SqlCommand cmd = new SqlCommand("xSp_m_PHolidays_Del", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        for (int j = 0; j < param.Count(); j++)
                        {
                            cmd.Parameters.Add(param[j]);
                        }
                        cmd.Parameters.Add("@iResult", System.Data.SqlDbType.Int);
                        cmd.Parameters["@iResult"].Direction = ParameterDirection.Output;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        i = (int)cmd.Parameters["@iResult"].Value;
                    }
                }
                return Ok(i);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [SwaggerOperation(Tags = new[] { "Transactions" })]
        [HttpDelete, Route("CaltaRio/DeleteLeaveApp")]
        public IHttpActionResult DeleteLeaveApp(int iTransId, int iUser, int iType)
        {
            int i = 0;
            try
            {
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iTransId", Value = iTransId},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iUser", Value = iUser}
                };

                using (SqlConnection con = new SqlConnection(strConnection))
                {
                    using (SqlCommand cmd = new SqlCommand("xsp_t_LeaveApplication_Del", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        for (int j = 0; j < param.Count(); j++)
                        {
                            cmd.Parameters.Add(param[j]);
                        }
                        cmd.Parameters.Add("@iResult", System.Data.SqlDbType.Int);
                        cmd.Parameters["@iResult"].Direction = ParameterDirection.Output;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        i = (int)cmd.Parameters["@iResult"].Value;
                    }
                }
                return Ok(i);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Fills a DataSet so every result set the procedure returns reaches the client. It is
        /// serialized as an object keyed by the adapter's table names: Table, Table1 and so on.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Transactions" })]
        [HttpGet, Route("CaltaRio/GetLeaveApp")]
        public IHttpActionResult GetLeaveApp(int iTransId, int iYear, int iEmployee, int iUser, int iType)
        {
            try
            {
                cmdData = new SqlCommand("xSp_t_GetLeaveApplication");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iTransId", iTransId);
                cmdData.Parameters.AddWithValue("@iYear", iYear);
                cmdData.Parameters.AddWithValue("@iEmployee", iEmployee);
                cmdData.Parameters.AddWithValue("@iType", iType);
                cmdData.Parameters.AddWithValue("@iUser", iUser);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                dataAdapter.Fill(ds);

                return Ok(ds);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Returns the pending leave applications visible to the given user and type as a single
        /// table.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Transactions" })]
        [HttpGet, Route("CaltaRio/GetLeaveAppApproval")]
        public IHttpActionResult GetLeaveAppApproval(int iUser, int iType)
        {
            try
            {
                cmdData = new SqlCommand("xSp_t_GetLeaveApplication_Pend");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iType", iType);
                cmdData.Parameters.AddWithValue("@iUser", iUser);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                dataAdapter.Fill(dt);

                return Ok(dt);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [SwaggerOperation(Tags = new[] { "Transactions" })]
        [HttpPost, Route("CaltaRio/LeaveAppAuthorization")]
        public IHttpActionResult LeaveAppAuthorization(int iTransId, int iAuth, string sRemarks, int iUser, int iType)
        {
            int i = 0;
            // A SqlParameter whose Value is null is not sent at all, so a missing remark is
            // replaced with an empty string to keep @sRemarks in the call.
            if (sRemarks == null)
            {
                sRemarks = "";
            }

            try
            {
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iTransId", Value = iTransId},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iAuth", Value = iAuth},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sRemarks", Value = sRemarks},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iUser", Value = iUser},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iType", Value = iType},


                };

                using (SqlConnection con = new SqlConnection(strConnection))
                {
                    using (SqlCommand cmd = new SqlCommand("xsp_t_LeaveApplicationAuth", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        for (int j = 0; j < param.Count(); j++)
                        {
                            cmd.Parameters.Add(param[j]);
                        }
                        cmd.Parameters.Add("@iResult", System.Data.SqlDbType.Int);
                        cmd.Parameters["@iResult"].Direction = ParameterDirection.Output;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        i = (int)cmd.Parameters["@iResult"].Value;
                    }
                }
                return Ok(i);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [SwaggerOperation(Tags = new[] { "Masters" })]
        [HttpPost, Route("CaltaRio/PostWeeklyOff")]
        public IHttpActionResult PostWeeklyOff([FromBody] WeeklyOffDays obj)
        {
            int i = 0;
            try
            {
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sDay", Value = obj.sDay},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@fDay", Value = obj.fDay},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iSINo", Value = obj.iSINo}
                };

                using (SqlConnection con = new SqlConnection(strConnection))
                {
                    using (SqlCommand cmd = new SqlCommand("xsp_c_PWeeklyOff", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        for (int j = 0; j < param.Count(); j++)
                        {
                            cmd.Parameters.Add(param[j]);
                        }
                        cmd.Parameters.Add("@iResult", System.Data.SqlDbType.Int);
                        cmd.Parameters["@iResult"].Direction = ParameterDirection.Output;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        i = (int)cmd.Parameters["@iResult"].Value;
                    }
                }
                return Ok(i);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [SwaggerOperation(Tags = new[] { "Masters" })]
        [HttpDelete, Route("CaltaRio/DeleteWeeklyOff")]
        public IHttpActionResult DeleteWeeklyOff(int iSINo)
        {
            int i = 0;
            try
            {
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iSINo", Value = iSINo}
                };

                using (SqlConnection con = new SqlConnection(strConnection))
                {
                    using (SqlCommand cmd = new SqlCommand("xsp_c_WeeklyOff_Del", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        for (int j = 0; j < param.Count(); j++)
                        {
                            cmd.Parameters.Add(param[j]);
                        }
                        cmd.Parameters.Add("@iResult", System.Data.SqlDbType.Int);
                        cmd.Parameters["@iResult"].Direction = ParameterDirection.Output;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        i = (int)cmd.Parameters["@iResult"].Value;
                    }
                }
                return Ok(i);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Returns the menu rows for a user id and type as a plain JSON array, which is empty when
        /// the procedure yields nothing.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Login" })]
        [HttpGet, Route("CaltaRio/GetMenu")]
        public IHttpActionResult GetMenu(int iUId, int iType)
        {
            try
            {
                cmdData = new SqlCommand("xsp_s_Menu");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iUId", iUId);
                cmdData.Parameters.AddWithValue("@iType", iType);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                dataAdapter.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    response.ResultData = JsonConvert.SerializeObject(dt, Formatting.None);
                }
                return Ok(dt);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Stores one chat message between iFrom and iTo. sTime is passed as text, so the client
        /// must send it in a format the procedure accepts.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Chat" })]
        [HttpPost, Route("CaltaRio/PostChat")]
        public IHttpActionResult PostChat([FromBody] Chat obj)
        {
            int i = 0;
            try
            {
                SqlParameter[] param = new SqlParameter[] {
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iFrom", Value = obj.iFrom},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iTo", Value = obj.iTo},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sMessage", Value = obj.sMessage},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.Int, Direction = System.Data.ParameterDirection.Input, ParameterName = "@iType", Value = obj.iType},
                    new SqlParameter{SqlDbType = System.Data.SqlDbType.VarChar, Direction = System.Data.ParameterDirection.Input, ParameterName = "@sTime", Value = obj.sTime}
                };

                using (SqlConnection con = new SqlConnection(strConnection))
                {
                    using (SqlCommand cmd = new SqlCommand("xsp_t_Ins_Chat", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        for (int j = 0; j < param.Count(); j++)
                        {
                            cmd.Parameters.Add(param[j]);
                        }
                        cmd.Parameters.Add("@iResult", System.Data.SqlDbType.Int);
                        cmd.Parameters["@iResult"].Direction = ParameterDirection.Output;
                        con.Open();
                        cmd.ExecuteNonQuery();
                        i = (int)cmd.Parameters["@iResult"].Value;
                    }
                }
                return Ok(i);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Takes its whole input as a single JSON string in the json query parameter, which the
        /// client must URL-encode. It returns every result set of xsp_t_GetChatSummary as a
        /// DataSet.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Chat" })]
        [HttpGet, Route("CaltaRio/GetChatSummary")]
        public IHttpActionResult ChatSummary(string json)
        {
            try
            {
                // A null json throws from DeserializeObject, and a null Details list throws in the
                // foreach; both end as 500 responses.
                GroupDetails groupDetails = JsonConvert.DeserializeObject<GroupDetails>(json);
                // A null search text would leave @sSearch unsent, so it is replaced with an empty
                // string.
                if (groupDetails.sSearch == null)
                {
                    groupDetails.sSearch = "";
                }

                // The column order must match [dbo].[type_t_GroupDetails], since table-valued rows
                // are matched by position. Each group from the request becomes one row.
                DataTable dt = new DataTable();
                dt.Columns.Add("iGroupId", typeof(int));
                dt.Columns.Add("iMaxId", typeof(int));

                foreach (Group group in groupDetails.Details)
                {
                    dt.Rows.Add(group.iGroupId, group.iMaxId);
                }

                SqlParameter[] param = new SqlParameter[] {
                     new SqlParameter{SqlDbType = System.Data.SqlDbType.Structured, Direction = System.Data.ParameterDirection.Input, ParameterName = "@type_t_GroupDetails", TypeName = "[dbo].[type_t_GroupDetails]", Value = dt}
                };

                cmdData = new SqlCommand("xsp_t_GetChatSummary");
                cmdData.CommandType = CommandType.StoredProcedure;
                // iDisplayLength and iDisplayStart are paging values passed straight through; the
                // procedure applies them.
                cmdData.Parameters.AddWithValue("@iDisplayLength", groupDetails.iDisplayLength);
                cmdData.Parameters.AddWithValue("@iDisplayStart", groupDetails.iDisplayStart);
                cmdData.Parameters.AddWithValue("@sSearch", groupDetails.sSearch);
                cmdData.Parameters.AddWithValue("@iUser", groupDetails.iUser);

                // The table-valued parameter joins the named scalar parameters on the same
                // command.
                cmdData.Parameters.Add(param[0]);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                dataAdapter.Fill(ds);

                return Ok(ds);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [SwaggerOperation(Tags = new[] { "Chat" })]
        [HttpGet, Route("CaltaRio/GetChatDetails")]
        public IHttpActionResult ChatDetails(int iDisplayLength, int iDisplayStart, string sSearch, int iFrom, int iTo,int iType)
        {
            if(sSearch == null)
            {
                sSearch = "";
            }
            try
            {
                cmdData = new SqlCommand("xsp_t_GetChatDetails");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iDisplayLength", iDisplayLength);
                cmdData.Parameters.AddWithValue("@iDisplayStart", iDisplayStart);
                cmdData.Parameters.AddWithValue("@sSearch", sSearch);
                cmdData.Parameters.AddWithValue("@iFrom", iFrom);
                cmdData.Parameters.AddWithValue("@iTo", iTo);
                cmdData.Parameters.AddWithValue("@iType", iType);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                dataAdapter.Fill(ds);

                return Ok(ds);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Uses the same json input shape as ChatSummary, but sends the procedure only the user id
        /// and the group table.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Chat" })]
        [HttpGet, Route("CaltaRio/GetNotification")]
        public IHttpActionResult GetNotification(string json)
        {
            try
            {
                GroupDetails groupDetails = JsonConvert.DeserializeObject<GroupDetails>(json);

                DataTable dt = new DataTable();
                dt.Columns.Add("iGroupId", typeof(int));
                dt.Columns.Add("iMaxId", typeof(int));

                foreach (Group group in groupDetails.Details)
                {
                    dt.Rows.Add(group.iGroupId, group.iMaxId);
                }

                SqlParameter[] param = new SqlParameter[] {
                     new SqlParameter{SqlDbType = System.Data.SqlDbType.Structured, Direction = System.Data.ParameterDirection.Input, ParameterName = "@type_t_GroupDetails", TypeName = "[dbo].[type_t_GroupDetails]", Value = dt}
                };

                cmdData = new SqlCommand("xsp_t_GetNotification");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iUser", groupDetails.iUser);

                cmdData.Parameters.Add(param[0]);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                dataAdapter.Fill(ds);

                return Ok(ds);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// This GET changes data. It opens conn itself because ExecuteNonQuery, unlike Fill, needs
        /// an already open connection.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Chat" })]
        [HttpGet, Route("CaltaRio/UpdateNotification")]
        public IHttpActionResult UpdateNotification(int iMaxId, int iFrom, int iTo, int iType)
        {
            try
            {
                cmdData = new SqlCommand("xsp_t_UpdateNotificationStatus");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iMaxId", iMaxId);
                cmdData.Parameters.AddWithValue("@iFrom", iFrom);
                cmdData.Parameters.AddWithValue("@iTo", iTo);
                cmdData.Parameters.AddWithValue("@iType", iType);
                cmdData.Connection = conn;

                conn.Open();
                // ExecuteNonQuery returns the number of affected rows, or -1 when the procedure
                // runs with SET NOCOUNT ON.
                int i = cmdData.ExecuteNonQuery();
                conn.Close();

                return Ok(i);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
            finally
            {
                // Covers the exception path. Closing a connection that is already closed does
                // nothing, so the second close after success has no effect.
                conn.Close();
            }
        }

        [SwaggerOperation(Tags = new[] { "Chat" })]
        [HttpGet, Route("CaltaRio/GetChatList")]
        public IHttpActionResult ChatList(string sSearch, int iUser)
        {
            if(sSearch == null)
            {
                sSearch = "";
            }
            try
            {
                cmdData = new SqlCommand("xsp_t_GetChatList");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@sSearch", sSearch);
                cmdData.Parameters.AddWithValue("@iUser", iUser);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                dataAdapter.Fill(ds);

                return Ok(ds);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Passes iId and the user id unchanged to xsp_t_GroupEmployeeList and returns all of its
        /// result sets as a DataSet.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Chat" })]
        [HttpGet, Route("CaltaRio/GetGroupEmployeeList")]
        public IHttpActionResult ChatGroupEmployeeList(int iId, int iUser)
        {
            try
            {
                cmdData = new SqlCommand("xsp_t_GroupEmployeeList");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iId", iId);
                cmdData.Parameters.AddWithValue("@iUser", iUser);
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                dataAdapter.Fill(ds);

                return Ok(ds);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

    }
}
