/*
 * Exposes read-only HTTP GET endpoints under the Max route, each running one SQL Server stored
 * procedure with its query-string arguments and returning the rows. Every action follows the same
 * path: build a stored-procedure SqlCommand on the shared connection, fill a DataTable or DataSet
 * through a SqlDataAdapter, then wrap the result. Most actions put the result, serialized to a
 * JSON string, into the shared response object with a Status of Success, Failure or Error;
 * GetMasters instead returns the table directly. Each action catches its own exceptions, logs them
 * with the action name and answers with HTTP 500.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using CaltaRio.Logs;
using CaltaRio.Models;
using Swashbuckle.Swagger.Annotations;
using Newtonsoft.Json;

namespace CaltaRio.Controllers
{
    public partial class MaxController : ApiController
    {
        #region Global_Declarations
        /// <summary>
        /// Holds the reply built by the current action; every path of each action assigns it before
        /// returning, so no branch reads a value left from an earlier step.
        /// </summary>
        private HttpResponseMessage responseMsg;
        #endregion

        #region GetFields

        /// <summary>
        /// Returns the field rows for a document type. Unlike the other actions it first writes an
        /// audit entry when AuditEnabled equals 1, before the query runs, so a request is audited
        /// even if the query then fails.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Max" })]
        [Route("Max/GetFields"), HttpGet]
        public HttpResponseMessage GetFields(Int32 iDoctype)
        {
            if (AuditEnabled == 1)
            {
                log.LogAudit(iDoctype.ToString(), "api", 1);
            }

            try
            {
                // cmdData, dataAdapter, dt and ds are instance members reused by every action;
                // each call replaces them with new objects rather than clearing the old ones.
                cmdData = new SqlCommand("xsp_c_GetFields");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iDoctype", iDoctype);
                cmdData.Connection = conn;
                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                // Fill opens the connection if it is closed and returns it to its previous state
                // afterwards, so no explicit Open or Close is needed here.
                dataAdapter.Fill(dt);
                // An empty result still answers HTTP 200; callers must check Status, which becomes
                // Failure with the message No Data, while ResultData then holds an empty JSON
                // array.
                if (dt.Rows.Count > 0)
                {
                    response.Status = "Success";
                    response.MessageDescription = "";
                    // ResultData carries the table as JSON text, so the body nests a JSON string
                    // inside a field and clients must parse it a second time.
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
                // Only the exception message reaches the client; the full exception, stack trace
                // included, goes to the log below.
                response.MessageDescription = ex.Message;
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);

                // The log entry names the controller class and the routed action so that failures
                // from this shared catch pattern can be told apart.
                string action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());

                return responseMsg;
            }
        }
        #endregion

        #region GetMasters

        /// <summary>
        /// Returns master records filtered by tag, type, user and search text. The DataTable goes
        /// back directly through Ok, so there is no Status wrapper: an empty result is an empty
        /// list with HTTP 200, and an error body is only the message text with HTTP 500.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Max" })]
        [Route("Max/GetMasters"), HttpGet]
        public IHttpActionResult GetMasters(Int32 iTag, Int32 iType, String search, Int32 iUser)
        {
            try
            {
                // A missing search value binds as null; AddWithValue does not send a null as a
                // database NULL, so the empty string keeps the @search parameter supplied.
                if (search == null)
                {
                    search = "";
                }
                cmdData = new SqlCommand("xsp_m_Web_GetMasters");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iTag", iTag);
                cmdData.Parameters.AddWithValue("@iType", iType);
                cmdData.Parameters.AddWithValue("@search", search);
                cmdData.Parameters.AddWithValue("@iUser", iUser);
                cmdData.Connection = conn;
                dataAdapter = new SqlDataAdapter(cmdData);
                dt = new DataTable();
                dataAdapter.Fill(dt);
                return Ok(dt);
            }
            catch (Exception ex)
            {
                String action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
        #endregion
        #region GetMenu

        [SwaggerOperation(Tags = new[] { "Max" })]
        [Route("Max/GetMenu"), HttpGet]
        public HttpResponseMessage GetMenu(Int32 iUser)
        {
            try
            {
                cmdData = new SqlCommand("xsp_s_GetMenuData");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@UserId", iUser);
                cmdData.Connection = conn;
                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                dataAdapter.Fill(ds);
                // Success depends only on at least one result set coming back; a result set with
                // zero rows still counts as Success here.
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
                response.MessageDescription = ex.Message;
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);

                String action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());

                return responseMsg;
            }
        }
        #endregion
        #region GetInputVariables
        [SwaggerOperation(Tags = new[] { "Max" })]
        [Route("Max/GetInputVariables"), HttpGet]
        public HttpResponseMessage GetInputVariables(Int32 iDoctype)
        {
            try
            {
                cmdData = new SqlCommand("xsp_t_getInvVariables");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iDoc", iDoctype);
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
                response.MessageDescription = ex.Message;
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);

                String action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());

                return responseMsg;
            }
        }
        #endregion
        #region GetDocSettings
        /// <summary>
        /// Returns the settings for one document type as five named result sets. Names are assigned
        /// by position, so the procedure's result sets must arrive in the order Inputs, Tags,
        /// Fields, Header, Body. The renaming runs before the count check and reads the first five
        /// tables, so fewer than five result sets raises an exception that the catch turns into
        /// HTTP 500.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Max" })]
        [Route("Max/GetDocSettings"), HttpGet]
        public HttpResponseMessage GetDocSettings(Int32 iDoctype)
        {
            try
            {
                cmdData = new SqlCommand("xsp_t_GetDocSettings");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Connection = conn;
                cmdData.Parameters.AddWithValue("@iDoc", iDoctype);
                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                dataAdapter.Fill(ds);
                // The table names become the JSON property names the serializer writes for each
                // table, which is what clients key on.
                ds.Tables[0].TableName = "Inputs";
                ds.Tables[1].TableName = "Tags";
                ds.Tables[2].TableName = "Fields";
                ds.Tables[3].TableName = "Header";
                ds.Tables[4].TableName = "Body";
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
                response.MessageDescription = ex.Message;
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);

                String action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());

                return responseMsg;
            }
        }
        #endregion

        #region GetMainSettings
        /// <summary>
        /// Returns global settings and takes no arguments. The five tables are renamed only inside
        /// the count check, in the order Tags, Inputs, Batch, RMA, Decimal, which differs from the
        /// order GetDocSettings uses, so each procedure's result-set order must match its own list.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Max" })]
        [Route("Max/GetMainSettings"), HttpGet]
        public HttpResponseMessage GetMainSettings()
        {
            try
            {
                cmdData = new SqlCommand("xsp_c_Settings");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Connection = conn;

                dataAdapter = new SqlDataAdapter(cmdData);
                ds = new DataSet();
                dataAdapter.Fill(ds);
                if (ds.Tables.Count > 0)
                {
                    ds.Tables[0].TableName = "Tags";
                    ds.Tables[1].TableName = "Inputs";
                    ds.Tables[2].TableName = "Batch";
                    ds.Tables[3].TableName = "RMA";
                    ds.Tables[4].TableName = "Decimal";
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
                response.MessageDescription = ex.Message;
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);

                String action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());

                return responseMsg;
            }
        }


        #endregion Get Main Settings

        #region GetProductDetails
        /// <summary>
        /// Returns every result set the product-details procedure produces for one product id,
        /// wrapped like GetMenu. An unknown id still answers HTTP 200 with Success if the procedure
        /// returns at least one result set, even an empty one.
        /// </summary>
        [SwaggerOperation(Tags = new[] { "Max" })]
        [Route("Max/GetProductDetails"), HttpGet]
        public HttpResponseMessage GetProductDetails(Int32 iProduct)
        {
            try
            {
                cmdData = new SqlCommand("xsp_m_ProductDetails");
                cmdData.CommandType = CommandType.StoredProcedure;
                cmdData.Parameters.AddWithValue("@iProduct", iProduct);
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
                response.MessageDescription = ex.Message;
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);

                String action = ControllerContext.RouteData.Values["action"].ToString();
                log.CreateLog(GetType().Name + "\nMethod: " + action + "\n" + ex.ToString());

                return responseMsg;
            }
        }


        #endregion
    }
}
