/*
 * Exposes HTTP endpoints under the Max route prefix, each of which runs one stored procedure on
 * the sqlConStringMax database and returns what it produces. Most actions build a SqlCommand in
 * the shared cmdData field and fill a DataSet or DataTable through dataAdapter. They then copy the
 * result, serialized to a JSON string by Json.NET, into the shared response object and wrap it in
 * an HTTP message. DeleteTransaction instead runs ExecuteNonQuery and reports the affected row
 * count. Status is Success, Failure or Error: Failure still carries HTTP 200, while Error carries
 * 500 after the exception is logged. GetPrev_Next_Top_DocNo differs by returning the DataSet
 * directly through Ok and the exception message through Content.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Data.SqlClient;
using System.Data;
using CaltaRio.Models;
using CaltaRio.Logs;
using System.Configuration;
using Newtonsoft.Json;
using CaltaRio.Enums;

using System.Security.Cryptography;
using Swashbuckle.Swagger.Annotations;

namespace CaltaRio.Controllers
{
    public partial class MaxController : ApiController
    {
        /// <summary>
        /// Logger used by the catch blocks; CreateLog receives the class name, action name and
        /// exception text, and LogAudit is called only from UserLogin and GetPrev_Next_Top_DocNo.
        /// </summary>
        private Log log = new Log();
        /// <summary>
        /// Reassigned to a fresh SqlCommand at the start of each action, so the initial empty
        /// command is never executed.
        /// </summary>
        public SqlCommand cmdData = new SqlCommand();
        /// <summary>
        /// Opened explicitly only by DeleteTransaction; the other actions leave it closed and let
        /// SqlDataAdapter.Fill open and close it around the query. Construction throws if the
        /// sqlConStringMax entry is absent from configuration, because the indexer then returns
        /// null.
        /// </summary>
        public SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["sqlConStringMax"].ConnectionString);
        /// <summary>
        /// Replaced by a new adapter bound to cmdData in each query action.
        /// </summary>
        public SqlDataAdapter dataAdapter = new SqlDataAdapter();
       
        /// <summary>
        /// Holder for single-table results (UserLogin, GetUnits, GetLayout, GetBillAdjustDetails),
        /// which test Rows.Count rather than Tables.Count.
        /// </summary>
        DataTable dt = new DataTable();
        /// <summary>
        /// Holder for multi-table results; it is also serialized as ResultData in
        /// DeleteTransaction's no-rows branch.
        /// </summary>
        DataSet ds = new DataSet();
       

        /// <summary>
        /// Parsed when the controller is constructed; a missing AuditEnabled setting makes ToString
        /// throw, and a non-numeric value makes Convert.ToInt32 throw a FormatException, either of
        /// which fails construction.
        /// </summary>
        public int AuditEnabled = Convert.ToInt32(ConfigurationManager.AppSettings["AuditEnabled"].ToString());
        /// <summary>
        /// Same connection string as conn, kept as plain text.
        /// </summary>
        public string strConnection = System.Configuration.ConfigurationManager.ConnectionStrings["sqlConStringMax"].ConnectionString;
        /// <summary>
        /// One APIResponse per controller instance; actions overwrite its fields before returning
        /// it, but the Error branches set only Status and MessageDescription and leave ResultData
        /// as it was.
        /// </summary>
        private CaltaRio.Models.APIResponse response = new CaltaRio.Models.APIResponse();

        #region Transaction


        /// <summary>
        /// Passes paging, sort and search values unchanged to xsp_t_GetTransactionSummary, so their
        /// meaning and valid ranges are decided by the procedure, not checked here.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Max" })]
        [HttpGet]
        [Route("Max/GetTransactionSummary")]
        public HttpResponseMessage GetTransactionSummary(int DisplayLength, int DisplayStart, int SortCol, string SortDir, string Search, int iUser, int iDocType)
        {
            // A null string given to AddWithValue produces a parameter with no value, which SQL
            // Server reports as not supplied, so an omitted Search query value becomes an empty
            // string instead.
            if (Search == null)
            {
                Search = "";
            }

            try
            {
                // The text is the procedure name because CommandType is set to StoredProcedure on
                // the next line.
                cmdData = new SqlCommand(@"xsp_t_GetTransactionSummary");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@DisplayLength", DisplayLength);
                cmdData.Parameters.AddWithValue("@DisplayStart", DisplayStart);
                cmdData.Parameters.AddWithValue("@SortCol", SortCol);
                cmdData.Parameters.AddWithValue("@SortDir", SortDir);
                cmdData.Parameters.AddWithValue("@Search", Search);
                cmdData.Parameters.AddWithValue("@iUser", iUser);
                cmdData.Parameters.AddWithValue("@iDocType", iDocType);
                // Connection is assigned after the parameters here and before them in other
                // actions; the order does not matter as long as both precede Fill.
                cmdData.Connection = conn;
                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                // Fill opens conn if it is closed and closes it afterwards; each result set
                // returned by the procedure becomes one table, named Table, Table1 and so on.
                dataAdapter.Fill(ds);


                // Zero tables means the procedure returned no result set at all; a result set with
                // zero rows still counts as a table, so that case reports Success.
                if (ds.Tables.Count > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    // ResultData holds a JSON string, not an object, so clients parse twice;
                    // Json.NET writes a DataSet as an object keyed by table name, e.g.
                    // {"Table":[{...},{...}]} for one result set of two rows.
                    response.ResultData = JsonConvert.SerializeObject(ds);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                else
                {
                    response.Status = "Failure";
                    response.MessageDescription = "No Data";
                    response.ResultData = JsonConvert.SerializeObject(ds);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                return responseMsg;
            }
            catch (Exception ex)
            {
                response.Status = "Error";
                response.MessageDescription = "An error occurred while processing the request.";
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);
                // The action name is read from route data so the log entry names the endpoint that
                // failed.
                string action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(this.GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());
                return responseMsg;
            }
        }

        /// <summary>
        /// Looks up a currency rate via xsp_t_Get_ExchangeRate; date is sent as a string, so its
        /// conversion and accepted format are decided on the SQL side rather than parsed here.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Max" })]
        [HttpGet]
        [Route("Max/GetExchangeRate")]
        public HttpResponseMessage GetExchangeRate(int iCurrency, string date)
        {
            try
            {
                cmdData = new SqlCommand(@"xsp_t_Get_ExchangeRate");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Connection = conn;
                cmdData.Parameters.AddWithValue("@iCurrency", iCurrency);
                cmdData.Parameters.AddWithValue("@date", date);
                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                dataAdapter.Fill(ds);


                if (ds.Tables.Count > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    response.ResultData = JsonConvert.SerializeObject(ds);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                else
                {
                    response.Status = "Failure";
                    response.MessageDescription = "No Data";
                    response.ResultData = JsonConvert.SerializeObject(ds);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                return responseMsg;
            }
            catch (Exception ex)
            {
                response.Status = "Error";
                response.MessageDescription = "An error occurred while processing the request.";
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);
                string action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(this.GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());
                return responseMsg;
            }
        }

        /// <summary>
        /// Fetches one transaction and its sections in a single procedure call, then names each
        /// result set so the JSON keys describe its role.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Max" })]
        [HttpGet]
        [Route("Max/GetTransactionDetails")]
        public HttpResponseMessage GetTransactionDetails(int iTransId, int iUser, int iDocType)
        {
            try
            {
                cmdData = new SqlCommand(@"xsp_t_GetTransactionDetails");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iTransId", iTransId);
                cmdData.Parameters.AddWithValue("@iUser", iUser);
                cmdData.Parameters.AddWithValue("@iDocType", iDocType);
                cmdData.Connection = conn;
                dataAdapter = new SqlDataAdapter(cmdData);
                DataSet dsDetails=new DataSet();
                dataAdapter.Fill(dsDetails);
                // Names are assigned by position, so the procedure must return at least eight
                // result sets in this order; with fewer, Tables[n] throws IndexOutOfRangeException
                // and the catch returns HTTP 500. A ninth or later set keeps its default name,
                // e.g. Table8.
                dsDetails.Tables[0].TableName = "Header";
                dsDetails.Tables[1].TableName = "Body";
                dsDetails.Tables[2].TableName = "Batch";
                dsDetails.Tables[3].TableName = "Bification";
                dsDetails.Tables[4].TableName = "Attachment";
                dsDetails.Tables[5].TableName = "Footer";
                dsDetails.Tables[6].TableName = "SerialNo";
                dsDetails.Tables[7].TableName = "Reference";
                
               

                if (dsDetails.Tables.Count > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    // With the renames the JSON reads
                    // {"Header":[...],"Body":[...],...,"Reference":[...]} instead of Table, Table1
                    // and so on.
                    response.ResultData = JsonConvert.SerializeObject(dsDetails);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                else
                {
                    response.Status = "Failure";
                    response.MessageDescription = "No Data";
                    response.ResultData = JsonConvert.SerializeObject(dsDetails);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                return responseMsg;
            }
            catch (Exception ex)
            {
                response.Status = "Error";
                response.MessageDescription = "An error occurred while processing the request.";
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);
                string action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(this.GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());
                return responseMsg;
            }
        }

        /// <summary>
        /// Runs xsp_t_DeleteTransaction as a non-query and reports Success when at least one row
        /// was affected.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Max" })]
        [HttpGet]
        [Route("Max/DeleteTransaction")]
        public HttpResponseMessage DeleteTransaction(string iId, int iUser, int iDocType)
        {
            try
            {
                cmdData = new SqlCommand(@"xsp_t_DeleteTransaction");
                cmdData.CommandType = CommandType.StoredProcedure;
                // iId is a string, so AddWithValue sends it as nvarchar and any conversion to the
                // procedure's parameter type happens in SQL Server.
                cmdData.Parameters.AddWithValue("@iId", iId);
                cmdData.Parameters.AddWithValue("@iUser", iUser);
                cmdData.Parameters.AddWithValue("@iDocType", iDocType);
                cmdData.Connection = conn;
                // Unlike Fill, ExecuteNonQuery needs an open connection, so conn is opened
                // explicitly here.
                conn.Open();
                // The value is the number of rows affected by the procedure's statements; if the
                // procedure sets NOCOUNT ON, the driver returns -1, which the next check treats as
                // Failure.
                int result = cmdData.ExecuteNonQuery();
                conn.Close();
                // Example: a procedure whose statements affect 4 rows gives Success with
                // ResultData "4"; 0 or -1 gives Failure with "No Data".
                if (result > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    response.ResultData = result.ToString();
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                else
                {
                    response.Status = "Failure";
                    response.MessageDescription = "No Data";
                    response.ResultData = JsonConvert.SerializeObject(ds);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                return responseMsg;
            }
            catch (Exception ex)
            {
                response.Status = "Error";
                response.MessageDescription = "An error occurred while processing the request.";
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);
                string action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(this.GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());
                return responseMsg;
            }
            finally
            {
                // Closes the connection even when ExecuteNonQuery throws; Close on an already
                // closed connection does nothing, so the earlier Close in the try block causes no
                // error here.
                conn.Close();
            }
        }

        /// <summary>
        /// Checks credentials by passing login name, password and type to xsp_s_UserLogin and
        /// treating any returned row as a successful login.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Max" })]
        [HttpPost]
        [Route("Max/UserLogin")]
        public HttpResponseMessage UserLogin([FromBody] Login obj)
    {
		try
        {           
            cmdData = new SqlCommand(@"xsp_s_UserLogin");
            cmdData.CommandType = CommandType.StoredProcedure;
            // obj comes from the request body; if the body is missing or cannot be bound, obj is
            // null and this line throws, which the catch turns into HTTP 500.
            cmdData.Parameters.AddWithValue("@sLoginName", obj.sLoginName);
            cmdData.Parameters.AddWithValue("@sPassword", obj.sPassword);
            cmdData.Parameters.AddWithValue("@iType", obj.iType);
            cmdData.Connection = conn;
            dataAdapter = new SqlDataAdapter(cmdData);
            dt = new DataTable();
            // Filling a DataTable keeps only the first result set the procedure returns.
            dataAdapter.Fill(dt);
            // The returned rows, serialized as a JSON array, are what the client receives as the
            // user record.
            if (dt.Rows.Count > 0)
            {
                response.Status = "Success";
                response.MessageDescription = "";
                response.ResultData = JsonConvert.SerializeObject(dt);
                responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
            }
            else
            {
                response.Status = "Failure";
                // The same message is sent for an unknown login name and for a wrong password, so
                // the caller cannot tell the two apart.
                response.MessageDescription = "Incorrect Username or Password";
                response.ResultData = JsonConvert.SerializeObject(dt);
                responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
            }
            return responseMsg; 
        }
        catch (Exception ex)
        {
			// This path also writes an audit entry, tagged with the EXCEPTION member of
			// UserResponseActions converted to its integer value.
			log.LogAudit(ex.ToString(), ControllerContext.RouteData.Values["action"].ToString(), Convert.ToInt32(UserResponseActions.EXCEPTION));
			response.Status = "Error";
			response.MessageDescription = "An error occurred while processing the request.";
			responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);
			string action = ControllerContext.RouteData.Values["action"].ToString();
			log.CreateLog(this.GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());
			return responseMsg;
			
        }
	}
	


    #region Stock Linking
    /// <summary>
    /// Lists serial numbers for a product within a transaction, narrowed by batch text, via
    /// xsp_t_GetSerialNos.
    /// </summary>
    [SwaggerOperation(Tags = new[] { "Max" })]
        [HttpGet]
        [Route("Max/GetSerialNos")]
        public HttpResponseMessage GetSerialNos(int iProduct, int iTransId, string Batch)
        {
            // Same null-to-empty substitution as Search above, so an omitted Batch still supplies
            // a value for @Batch.
            if (Batch == null)
            {
                Batch = "";}
            try
            {
                cmdData = new SqlCommand(@"xsp_t_GetSerialNos");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iProduct", iProduct);
                cmdData.Parameters.AddWithValue("@iTransId", iTransId);
                cmdData.Parameters.AddWithValue("@Batch", Batch);
                cmdData.Connection = conn;
                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                dataAdapter.Fill(ds);
                
              
                    if (ds.Tables.Count > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    response.ResultData = JsonConvert.SerializeObject(ds);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                else
                {
                    response.Status = "Failure";
                    response.MessageDescription = "No Data";
                    response.ResultData = JsonConvert.SerializeObject(ds);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                return responseMsg;
            }
            catch (Exception ex)
            {
                response.Status = "Error";
                response.MessageDescription = "An error occurred while processing the request.";
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);
                string action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(this.GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());
                return responseMsg;
            }
        }

    /// <summary>
    /// Lists batches for a product, transaction and unit through xsp_t_GetBatch, returning every
    /// result set as GetTransactionSummary does.
    /// </summary>
    [SwaggerOperation(Tags = new[] { "Max" })]
        [HttpGet]
        [Route("Max/GetBatch")]
        public HttpResponseMessage GetBatch(int iProduct, int iTransId, int iUnit)
        {
            try
            {
                cmdData = new SqlCommand(@"xsp_t_GetBatch");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iProduct", iProduct);
                cmdData.Parameters.AddWithValue("@iTransId", iTransId);
                cmdData.Parameters.AddWithValue("@iUnit", iUnit);
                cmdData.Connection = conn;
                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                dataAdapter.Fill(ds);
                
              
                    if (ds.Tables.Count > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    response.ResultData = JsonConvert.SerializeObject(ds);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                else
                {
                    response.Status = "Failure";
                    response.MessageDescription = "No Data";
                    response.ResultData = JsonConvert.SerializeObject(ds);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                return responseMsg;
            }
            catch (Exception ex)
            {
                response.Status = "Error";
                response.MessageDescription = "An error occurred while processing the request.";
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);
                string action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(this.GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());
                return responseMsg;
            }
        }
    #endregion Stock Linking

    #region Related Transactions

    /// <summary>
    /// Returns the result of xsp_t_Prev_Next_Top_DocNo for a transaction, type and document type
    /// without the APIResponse envelope.
    /// </summary>
    [SwaggerOperation(Tags = new[] { "Max" })]
        [HttpGet]
        [Route("Max/Prev_Next_Top_DocNo")]
        public IHttpActionResult GetPrev_Next_Top_DocNo(int iTransID, int iType, int iDocType)
        {
            try
            {
                cmdData = new SqlCommand(@"xsp_t_Prev_Next_Top_DocNo");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iTransID", iTransID);
                cmdData.Parameters.AddWithValue("@iType", iType);
                cmdData.Parameters.AddWithValue("@iDocType", iDocType);  
                cmdData.Connection = conn;
                dataAdapter = new SqlDataAdapter(cmdData);
                DataSet dsIDs = new DataSet();
                dataAdapter.Fill(dsIDs);
               
                // Ok hands the DataSet to the configured media formatter, so the client gets the
                // tables directly rather than a ResultData string; there is no Failure case, and
                // an empty DataSet is still HTTP 200.
                return Ok(dsIDs);

            }
            catch (Exception ex)
            {
                log.LogAudit(ex.ToString(), ControllerContext.RouteData.Values["action"].ToString(), Convert.ToInt32(UserResponseActions.EXCEPTION));
                // The error body is the exception message itself, and here only LogAudit records
                // the exception, not CreateLog.
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    #endregion Related Transactions

    #region BillAdjustment

    /// <summary>
    /// Returns units matching a product, type, search text and user from xsp_m_GetUnits.
    /// </summary>
    [SwaggerOperation(Tags = new[] { "Max" })]
        [HttpGet]
        [Route("Max/GetUnits")]
        public HttpResponseMessage GetUnits(int iProduct, int iType, string search, int iUser)
        {
            try
            {
                // This null check sits inside the try, unlike the others, but has the same effect
                // of sending an empty string in place of null.
                if (search == null)
                    search = "";
                cmdData = new SqlCommand(@"xsp_m_GetUnits");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iProduct", iProduct);
                cmdData.Parameters.AddWithValue("@iType", iType);
                cmdData.Parameters.AddWithValue("@search", search);
                cmdData.Parameters.AddWithValue("@iUser", iUser);
                cmdData.Connection = conn;
                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                dataAdapter.Fill(dt);


                // Success requires at least one row, so an empty result set gives Failure with "No
                // Data" and the JSON array "[]" in ResultData.
                if (dt.Rows.Count > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    response.ResultData = JsonConvert.SerializeObject(dt);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                else
                {
                    response.Status = "Failure";
                    response.MessageDescription = "No Data";
                    response.ResultData = JsonConvert.SerializeObject(dt);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                return responseMsg;
            }
            catch (Exception ex)
            {
                response.Status = "Error";
                response.MessageDescription = "An error occurred while processing the request.";
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);
                string action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(this.GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());
                return responseMsg;
            }
        }

    /// <summary>
    /// Reads the layout for a document type from xsp_t_GetLayout as a single table.
    /// </summary>
    [SwaggerOperation(Tags = new[] { "Max" })]
        [HttpGet]
        [Route("Max/GetLayout")]
        public HttpResponseMessage GetLayout(int iDoctype)
        {
            try
            {
                cmdData = new SqlCommand(@"xsp_t_GetLayout");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Connection = conn;
                cmdData.Parameters.AddWithValue("@iDoctype", iDoctype);
                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                dataAdapter.Fill(dt);


                if (dt.Rows.Count > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    response.ResultData = JsonConvert.SerializeObject(dt);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                else
                {
                    response.Status = "Failure";
                    response.MessageDescription = "No Data";
                    response.ResultData = JsonConvert.SerializeObject(dt);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                return responseMsg;
            }
            catch (Exception ex)
            {
                response.Status = "Error";
                response.MessageDescription = "An error occurred while processing the request.";
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);
                string action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(this.GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());
                return responseMsg;
            }
        }

    /// <summary>
    /// Returns bill adjustment rows for an account and transaction of the given document type from
    /// xsp_t_GetBillAdjustDetails.
    /// </summary>
    [SwaggerOperation(Tags = new[] { "Max" })]
        [HttpGet]
        [Route("Max/GetBillAdjustDetails")]
        public HttpResponseMessage GetBillAdjustDetails(int iDoctype, int iAccount, int iTransId)
        {
            try
            {
                cmdData = new SqlCommand(@"xsp_t_GetBillAdjustDetails");
                cmdData.CommandType = CommandType.StoredProcedure;
                
                cmdData.Connection = conn;
                cmdData.Parameters.AddWithValue("@iDoctype", iDoctype);
                cmdData.Parameters.AddWithValue("@iAccount", iAccount);
                cmdData.Parameters.AddWithValue("@iTransId", iTransId);
                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                // Only the first result set is loaded into dt; any further sets the procedure
                // returns are not read.
                dataAdapter.Fill(dt);


                if (dt.Rows.Count > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    response.ResultData = JsonConvert.SerializeObject(dt);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                else
                {
                    response.Status = "Failure";
                    response.MessageDescription = "No Data";
                    response.ResultData = JsonConvert.SerializeObject(dt);
                    responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                }
                return responseMsg;
            }
            catch (Exception ex)
            {
                response.Status = "Error";
                response.MessageDescription = "An error occurred while processing the request.";
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);
                string action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(this.GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());
                return responseMsg;
            }
        }
    #endregion BillAdjustment		

    #endregion Transaction		
    }
}
