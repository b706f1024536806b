/*
 * Receives a posted transaction as loose JSON, audits it when enabled, and saves it through one of
 * several SQL Server stored procedures chosen by the document code. The code is first folded into
 * a family value. The Header and Body sections, plus any non-empty optional sections, are turned
 * into DataTables through a JSON round trip. The chosen branch reads the column list of its table
 * types, reorders the Header and Body tables to match, sends all tables as table-valued parameters
 * and returns the procedure's result sets as JSON inside the response object. Any exception
 * becomes a logged 500 reply, and the method reads and writes instance members (connection string,
 * logger, audit switch, DataSet, adapter, response objects) rather than locals.
 */
using CaltaRio.Logs;
using CaltaRio.Models;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Swashbuckle.Swagger.Annotations;
using Newtonsoft.Json;
using System.Data.SqlTypes;

namespace CaltaRio.Controllers
{
    public partial class MaxController : ApiController
    {
        /// <summary>
        /// POST Max/PostTransaction, grouped under the Max tag in Swagger. The body is bound as
        /// dynamic, so no shape is checked up front. Each property is looked up only when the code
        /// reads it, and a wrong type fails only at the point where it is converted.
        /// </summary>
        [SwaggerOperation(Tags = new string[] { "Max" })]
        [HttpPost]
        [Route("Max/PostTransaction")]
        public HttpResponseMessage PostTransaction([FromBody] dynamic obj)
        {
            // Auditing runs only when the switch equals exactly 1. It runs before the try block,
            // so the raw request is recorded even when later parsing throws, and an exception from
            // the audit call itself is not handled by the catch below.
            if (AuditEnabled == 1)
            {
                // The whole body is serialized back to JSON text, so the audit record holds the
                // request as received, before the document code is rewritten further down.
                log.LogAudit(JsonConvert.SerializeObject(obj), "api", 1);
            }

            // Everything from reading the document code to building the reply sits in one try. A
            // bad JSON shape, a database error and a missing Header row therefore all produce the
            // same 500 reply.
            try
            {
                // The caller's own document code is read once, before the remapping below. That
                // untouched value is what later goes to the procedures as @iDocType, so they still see
                // the detailed code. A missing or non-numeric iDoctype fails here and ends in the
                // catch block.
                int iDocType = obj.iDoctype;

                #region Parameter Assignment

                // The incoming detailed code is folded into a family code that picks the branch
                // below. Only the branch test uses the folded value; the procedures get the
                // original. For example, 2150 becomes 2, 4010 and 6010 both become 4, 5010 becomes
                // 5, 7010 becomes 7, and 8010 and 9010 both become 8. Each range includes its
                // start, such as 4000, and excludes its end. Codes outside every range, such as 1
                // or 3, keep their value and choose their branch directly.
                if (iDocType >= 2000 && iDocType < 3000)
                {
                    // Writing back into the dynamic object replaces the iDoctype property in
                    // place. Nothing after this point serializes the whole object again, only its
                    // sections, so the change reaches only the branch tests.
                    obj.iDoctype = 2;
                }

                else if ((iDocType >= 4000 && iDocType < 5000) || (iDocType >= 6000 && iDocType < 7000))
                {
                    // Two separate ranges share family 4. For example, 4500 and 6500 both end in
                    // the branch that calls xsp_t_Ins_Trans_Payment, which still receives 4500 or
                    // 6500 as @iDocType.
                    obj.iDoctype = 4;
                }

                else if (iDocType >= 5000 && iDocType < 6000)
                {
                    // Codes 5000 to 5999 go to the branch that calls xsp_t_Ins_Trans_Receipt.
                    obj.iDoctype = 5;
                }

                else if (iDocType >= 7000 && iDocType < 8000)
                {
                    // Codes 7000 to 7999 go to the branch that calls xsp_t_Ins_Trans_OpeningStock.
                    obj.iDoctype = 7;
                }

                else if ((iDocType >= 8000 && iDocType < 9000) || (iDocType >= 9000 && iDocType < 10000))
                {
                    // Together the two conditions cover 8000 through 9999 as one range. For
                    // example, 9999 becomes 8, while 10000 is left as it is, matches no branch and
                    // is rejected as unknown.
                    obj.iDoctype = 8;
                }

                // Header and Body are always converted, unlike the optional sections below. A
                // request without them fails during conversion or when the table-valued parameter
                // is sent, and ends in the catch block.
                // The dynamic JSON is serialized and read back as a DataTable. Column names and
                // types therefore come from the JSON property names and the first row's values,
                // not from the database type. Column order is corrected later by SetColumnsOrder.
                DataTable TransInsert = JsonConvert.DeserializeObject<DataTable>(JsonConvert.SerializeObject(obj.Header));

                // Body is converted the same way as Header. Every branch reorders it and sends it
                // as a table-valued parameter, so each document family needs it.
                DataTable TransBodyInsert = JsonConvert.DeserializeObject<DataTable>(JsonConvert.SerializeObject(obj.Body));

                // Each optional section starts as an empty table paired with a flag set to true.
                // The flag later becomes the parameter's IsNullable value, and through the loop at
                // the command it decides whether that parameter is sent at all.
                DataTable TransBodyBatchInsert = new DataTable();

                Boolean param_TransBodyBatch_NULL = true;

                // A section counts as present only when the property exists, is not JSON null and
                // has at least one element. An absent property and an empty array both leave the
                // flag true.
                if (obj.Batch != null)
                {
                    // Count is read through the dynamic value, so Batch is expected to be a JSON
                    // array, which is also the shape the DataTable conversion needs.
                    if(obj.Batch.Count > 0)
                    {
                        // Optional sections use the same serialize-then-deserialize round trip as
                        // Header, so their columns also come from the JSON property names. Unlike
                        // Header and Body, these tables are never reordered against their table
                        // types, so their column order is the order in the request.
                        TransBodyBatchInsert = JsonConvert.DeserializeObject<DataTable>(JsonConvert.SerializeObject(obj.Batch));

                        // Clearing the flag is what makes the command include
                        // @t_type_TransBodyBatch. Only the branches for families 1, 2 and 3
                        // declare that parameter, so for the other families a Batch section is
                        // converted but not sent.
                        param_TransBodyBatch_NULL = false;
                    }
                }

                // InvInputs follows the same pattern and is likewise declared only in the branches
                // for families 1, 2 and 3.
                DataTable InvInputsInsert = new DataTable();

                Boolean param_InvInputs_NULL = true;
                
                if(obj.InvInputs != null)
                {
                    if (obj.InvInputs.Count > 0)
                    {
                        InvInputsInsert = JsonConvert.DeserializeObject<DataTable>(JsonConvert.SerializeObject(obj.InvInputs));

                        param_InvInputs_NULL = false;
                    }
                }
                

                // Attachment is declared in every branch, so a non-empty Attachment array reaches
                // whichever procedure runs.
                DataTable AttachInsert = new DataTable();

                Boolean param_Attach_NULL = true;

                if(obj.Attachment != null)
                {
                    if (obj.Attachment.Count > 0)
                    {
                        AttachInsert = JsonConvert.DeserializeObject<DataTable>(JsonConvert.SerializeObject(obj.Attachment));

                        param_Attach_NULL = false;
                    }
                }

                // The request property is named Ref, but its table goes to the @t_type_TransAdjust
                // parameter, which every branch declares.
                DataTable AdjustInsert = new DataTable();

                Boolean param_Adjust_NULL = true;

                if (obj.Ref != null)
                {
                    if (obj.Ref.Count > 0)
                    {
                        AdjustInsert = JsonConvert.DeserializeObject<DataTable>(JsonConvert.SerializeObject(obj.Ref));

                        param_Adjust_NULL = false;
                    }
                }

                // Footer is declared in every branch except the family 1 branch, so for family 1 a
                // footer is converted but never sent.
                DataTable FooterInsert = new DataTable();

                Boolean param_Footer_NULL = true;

                if(obj.Footer != null)
                {
                    if (obj.Footer.Count > 0)
                    {
                        FooterInsert = JsonConvert.DeserializeObject<DataTable>(JsonConvert.SerializeObject(obj.Footer));

                        param_Footer_NULL = false;
                    }
                }


                #endregion

                // Family 1 is reached only when the caller sends 1 itself, because no range folds
                // into 1. A code such as 1500 is not folded and falls through to the unknown-type
                // reply. This branch sends neither @iDocType nor a footer.
                if (obj.iDoctype == 1)
                {
                    // Asks SQL Server for the column names of the user-defined table type
                    // t_type_Trans. The result lands in the ds field, which is overwritten two
                    // statements later and then replaced by a new DataSet before the procedure
                    // runs.
                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_Trans')");

                    // Table-valued parameters are matched to their table type by column position,
                    // not by name. SetColumnsOrder is given the type's column list so the header
                    // table can line up with it; otherwise a body that lists its properties in
                    // another order would load values into the wrong columns.
                    TransInsert = DataTableExtension.SetColumnsOrder(TransInsert, ds.Tables[0]);

                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_TransBody')");

                    // Body gets the same treatment against the column list of t_type_TransBody.
                    TransBodyInsert = DataTableExtension.SetColumnsOrder(TransBodyInsert, ds.Tables[0]);

                    // The Header and Body parameters set no IsNullable, which leaves it false, so
                    // they are always added. Each optional parameter takes its section's flag as
                    // IsNullable, so a missing section is left out of the call entirely rather
                    // than sent as an empty table.
                    SqlParameter[] param = new SqlParameter[]
                            {
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Trans", TypeName = "[dbo].[t_type_Trans]", Value = TransInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransBody", TypeName = "[dbo].[t_type_TransBody]", Value = TransBodyInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransBodyBatch", TypeName = "[dbo].[t_type_TransBodyBatch]", IsNullable = param_TransBodyBatch_NULL, Value =TransBodyBatchInsert == null ? Convert.DBNull : TransBodyBatchInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_InvInputs", TypeName = "[dbo].[t_type_InvInputs]",IsNullable = param_InvInputs_NULL, Value = InvInputsInsert == null ? Convert.DBNull : InvInputsInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Attachment", TypeName = "[dbo].[t_type_Attachment]",IsNullable = param_Attach_NULL, Value = AttachInsert == null ? Convert.DBNull : AttachInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransAdjust", TypeName = "[dbo].[t_type_TransAdjust]",IsNullable = param_Adjust_NULL, Value = AdjustInsert == null ? Convert.DBNull : AdjustInsert}
                            };

                    // The connection is not opened here. SqlDataAdapter.Fill opens a closed
                    // connection for the call and closes it afterwards, and the using blocks
                    // dispose both objects even when Fill throws.
                    using (SqlConnection sqlCon = new SqlConnection(strConnection))
                    {
                        using (SqlCommand sqlcmd = new SqlCommand("xsp_t_Ins_Trans", sqlCon))
                        {
                            sqlcmd.CommandType = CommandType.StoredProcedure;

                            // Here IsNullable acts as a send flag: only parameters whose value is
                            // false are added. For example, with Batch absent and Attachment
                            // holding two rows, the Batch parameter is skipped and the Attachment
                            // parameter is added with its two-row table.
                            for (int i = 0; i < param.Count(); i++)
                            {
                                if (param[i].IsNullable == false)
                                { sqlcmd.Parameters.Add(param[i]); }
                            }

                            // @iResult is added last as an output integer. The reply below is
                            // built from the returned result sets, not from this value.
                            sqlcmd.Parameters.Add("@iResult", SqlDbType.Int);
                            sqlcmd.Parameters["@iResult"].Direction = ParameterDirection.Output;

                            // The adapter is stored in the dataAdapter field and uses this
                            // command, with its parameters, as its select command.
                            dataAdapter = new SqlDataAdapter(sqlcmd);

                            // A fresh DataSet replaces the column-list result used above, so only
                            // the procedure's own result sets reach the reply.
                            ds = new DataSet();

                            // Fill runs the procedure and adds one table per result set it
                            // returns. A database error throws and becomes the 500 reply in the
                            // catch block.
                            dataAdapter.Fill(ds);

                            string returnMessage = "";
                            // Insert or update is judged from the request, not from the database.
                            // A first Header row with iTransId 0 gives the insert message, and any
                            // other value gives the update message. An empty Header array fails
                            // here, after the procedure has already run.
                            if (obj.Header[0].iTransId == 0)
                            {
                                returnMessage = "Inserted successfully";
                            }
                            else
                            {
                                returnMessage = "Updated successfully";
                            }

                            // Success depends only on whether the procedure returned at least one
                            // result set; the rows inside it are not inspected. Zero result sets
                            // give a Failure status, still with HTTP 200.
                            if (ds.Tables.Count > 0)
                            {
                                response.Status = "Success";
                                response.MessageDescription = returnMessage;
                                // The whole DataSet is serialized to a JSON string, each result
                                // set under its table name (Fill names them Table, Table1 and so
                                // on). It is stored as a string inside the response object, so
                                // clients parse it a second time.
                                response.ResultData = JsonConvert.SerializeObject(ds);

                                // Request.CreateResponse writes the response object using the
                                // content type negotiated for this request.
                                responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                            }

                            else
                            {
                                response.Status = "Failure";
                                response.MessageDescription = "No Data";
                                // ResultData is filled even on this path, with the serialized
                                // empty DataSet.
                                response.ResultData = JsonConvert.SerializeObject(ds);
                                responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                            }
                        }

                        // Returning inside the using blocks still disposes the command and the
                        // connection before the reply leaves the method.
                        return responseMsg;
                    }
                }
                else if (obj.iDoctype == 2)
                {
                    // Family 2 reads the purchase table types and calls the purchase procedure.
                    // Unlike family 1, it also sends the caller's original code as @iDocType and
                    // sends the footer.
                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_Trans_Purchase')");

                    TransInsert = DataTableExtension.SetColumnsOrder(TransInsert, ds.Tables[0]);

                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_TransBody_Purchase')");

                    TransBodyInsert = DataTableExtension.SetColumnsOrder(TransBodyInsert, ds.Tables[0]);

                    // Header and Body go under purchase-specific names and types, while Batch,
                    // InvInputs, Attachment, Footer and Adjust reuse the common table types. For
                    // example, a request with iDoctype 2150 arrives here with @iDocType set to
                    // 2150.
                    SqlParameter[] param = new SqlParameter[]
                            {
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Trans_Purchase", TypeName = "[dbo].[t_type_Trans_Purchase]", Value = TransInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransBody_Purchase", TypeName = "[dbo].[t_type_TransBody_Purchase]", Value = TransBodyInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransBodyBatch", TypeName = "[dbo].[t_type_TransBodyBatch]", IsNullable = param_TransBodyBatch_NULL, Value =TransBodyBatchInsert == null ? Convert.DBNull : TransBodyBatchInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_InvInputs", TypeName = "[dbo].[t_type_InvInputs]",IsNullable = param_InvInputs_NULL, Value = InvInputsInsert == null ? Convert.DBNull : InvInputsInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Attachment", TypeName = "[dbo].[t_type_Attachment]",IsNullable = param_Attach_NULL, Value = AttachInsert == null ? Convert.DBNull : AttachInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Int, Direction = ParameterDirection.Input, ParameterName = "@iDocType", Value = iDocType},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransFooter", TypeName = "[dbo].[t_type_TransFooter]",IsNullable = param_Footer_NULL, Value = FooterInsert == null ? Convert.DBNull : FooterInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransAdjust", TypeName = "[dbo].[t_type_TransAdjust]",IsNullable = param_Adjust_NULL, Value = AdjustInsert == null ? Convert.DBNull : AdjustInsert}
                            };

                    using (SqlConnection sqlCon = new SqlConnection(strConnection))
                    {
                        using (SqlCommand sqlcmd = new SqlCommand("xsp_t_Ins_Trans_Purchase", sqlCon))
                        {
                            sqlcmd.CommandType = CommandType.StoredProcedure;

                            // The same filter as in family 1 applies: only parameters with
                            // IsNullable false are added, so omitted sections are not part of the
                            // call.
                            for (int i = 0; i < param.Count(); i++)
                            {
                                if (param[i].IsNullable == false)
                                { sqlcmd.Parameters.Add(param[i]); }
                            }

                            sqlcmd.Parameters.Add("@iResult", SqlDbType.Int);
                            sqlcmd.Parameters["@iResult"].Direction = ParameterDirection.Output;

                            dataAdapter = new SqlDataAdapter(sqlcmd);

                            ds = new DataSet();

                            // The DataSet filled here holds only the purchase procedure's result
                            // sets, because ds was replaced just above.
                            dataAdapter.Fill(ds);

                            string returnMessage = "";
                            // As in every branch, the insert or update wording comes from the
                            // first Header row's iTransId, not from the procedure's result.
                            if (obj.Header[0].iTransId == 0)
                            {
                                returnMessage = "Inserted successfully";
                            }
                            else
                            {
                                returnMessage = "Updated successfully";
                            }

                            // An empty result from the purchase procedure gives the same
                            // Failure-with-200 reply as in family 1.
                            if (ds.Tables.Count > 0)
                            {
                                response.Status = "Success";
                                response.MessageDescription = returnMessage;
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
                        }

                        // This return ends the request for family 2; the statements after the if
                        // chain are not reached.
                        return responseMsg;
                    }
                }
                else if (obj.iDoctype == 3)
                {
                    // Family 3 is reached only by a literal 3, since no range folds into it. It
                    // mirrors family 2 with the sales table types and xsp_t_Ins_Trans_Sales.
                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_Trans_Sales')");

                    TransInsert = DataTableExtension.SetColumnsOrder(TransInsert, ds.Tables[0]);

                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_TransBody_Sales')");

                    TransBodyInsert = DataTableExtension.SetColumnsOrder(TransBodyInsert, ds.Tables[0]);

                    // @iDocType here is always 3, because only an unfolded 3 reaches this branch.
                    SqlParameter[] param = new SqlParameter[]
                            {
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Trans_Sales", TypeName = "[dbo].[t_type_Trans_Sales]", Value = TransInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransBody_Sales", TypeName = "[dbo].[t_type_TransBody_Sales]", Value = TransBodyInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransBodyBatch", TypeName = "[dbo].[t_type_TransBodyBatch]", IsNullable = param_TransBodyBatch_NULL, Value =TransBodyBatchInsert == null ? Convert.DBNull : TransBodyBatchInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_InvInputs", TypeName = "[dbo].[t_type_InvInputs]",IsNullable = param_InvInputs_NULL, Value = InvInputsInsert == null ? Convert.DBNull : InvInputsInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Attachment", TypeName = "[dbo].[t_type_Attachment]",IsNullable = param_Attach_NULL, Value = AttachInsert == null ? Convert.DBNull : AttachInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Int, Direction = ParameterDirection.Input, ParameterName = "@iDocType", Value = iDocType},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransFooter", TypeName = "[dbo].[t_type_TransFooter]",IsNullable = param_Footer_NULL, Value = FooterInsert == null ? Convert.DBNull : FooterInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransAdjust", TypeName = "[dbo].[t_type_TransAdjust]",IsNullable = param_Adjust_NULL, Value = AdjustInsert == null ? Convert.DBNull : AdjustInsert}
                            };

                    using (SqlConnection sqlCon = new SqlConnection(strConnection))
                    {
                        // The sales procedure receives the same optional sections as the purchase
                        // procedure: Batch, InvInputs, Attachment, Footer and Adjust.
                        using (SqlCommand sqlcmd = new SqlCommand("xsp_t_Ins_Trans_Sales", sqlCon))
                        {
                            sqlcmd.CommandType = CommandType.StoredProcedure;

                            for (int i = 0; i < param.Count(); i++)
                            {
                                if (param[i].IsNullable == false)
                                { sqlcmd.Parameters.Add(param[i]); }
                            }

                            sqlcmd.Parameters.Add("@iResult", SqlDbType.Int);
                            sqlcmd.Parameters["@iResult"].Direction = ParameterDirection.Output;

                            dataAdapter = new SqlDataAdapter(sqlcmd);

                            ds = new DataSet();

                            // Fill opens the connection, runs xsp_t_Ins_Trans_Sales, stores one
                            // table per result set and closes the connection again.
                            dataAdapter.Fill(ds);

                            string returnMessage = "";
                            if (obj.Header[0].iTransId == 0)
                            {
                                returnMessage = "Inserted successfully";
                            }
                            else
                            {
                                returnMessage = "Updated successfully";
                            }

                            if (ds.Tables.Count > 0)
                            {
                                response.Status = "Success";
                                response.MessageDescription = returnMessage;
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
                        }

                        return responseMsg;
                    }
                }
                else if (obj.iDoctype == 4)
                {
                    // Family 4 covers 4000 to 4999, 6000 to 6999 and a literal 4. It uses the
                    // payment table types and sends no Batch or InvInputs parameter, so those
                    // sections are dropped even when present.
                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_Trans_Payment')");

                    TransInsert = DataTableExtension.SetColumnsOrder(TransInsert, ds.Tables[0]);

                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_TransBody_Payment')");

                    TransBodyInsert = DataTableExtension.SetColumnsOrder(TransBodyInsert, ds.Tables[0]);

                    // @iDocType is the only value in this call that still tells 4010 apart from
                    // 6010, since both arrive in this one branch.
                    SqlParameter[] param = new SqlParameter[]
                            {
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Trans_Payment", TypeName = "[dbo].[t_type_Trans_Payment]", Value = TransInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransBody_Payment", TypeName = "[dbo].[t_type_TransBody_Payment]", Value = TransBodyInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Attachment", TypeName = "[dbo].[t_type_Attachment]",IsNullable = param_Attach_NULL, Value = AttachInsert == null ? Convert.DBNull : AttachInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Int, Direction = ParameterDirection.Input, ParameterName = "@iDocType", Value = iDocType},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransFooter", TypeName = "[dbo].[t_type_TransFooter]",IsNullable = param_Footer_NULL, Value = FooterInsert == null ? Convert.DBNull : FooterInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransAdjust", TypeName = "[dbo].[t_type_TransAdjust]",IsNullable = param_Adjust_NULL, Value = AdjustInsert == null ? Convert.DBNull : AdjustInsert}
                            };

                    using (SqlConnection sqlCon = new SqlConnection(strConnection))
                    {
                        // From this branch on, the parameter set is Header, Body, Attachment,
                        // @iDocType, Footer and Adjust; only the type names, parameter names and
                        // procedure change.
                        using (SqlCommand sqlcmd = new SqlCommand("xsp_t_Ins_Trans_Payment", sqlCon))
                        {
                            sqlcmd.CommandType = CommandType.StoredProcedure;

                            for (int i = 0; i < param.Count(); i++)
                            {
                                if (param[i].IsNullable == false)
                                { sqlcmd.Parameters.Add(param[i]); }
                            }

                            sqlcmd.Parameters.Add("@iResult", SqlDbType.Int);
                            sqlcmd.Parameters["@iResult"].Direction = ParameterDirection.Output;

                            dataAdapter = new SqlDataAdapter(sqlcmd);

                            ds = new DataSet();

                            // A failure inside the payment procedure throws out of Fill and skips
                            // the reply building below.
                            dataAdapter.Fill(ds);

                            string returnMessage = "";
                            if (obj.Header[0].iTransId == 0)
                            {
                                returnMessage = "Inserted successfully";
                            }
                            else
                            {
                                returnMessage = "Updated successfully";
                            }

                            // An empty result here again gives Failure with HTTP 200, not an error
                            // status.
                            if (ds.Tables.Count > 0)
                            {
                                response.Status = "Success";
                                response.MessageDescription = returnMessage;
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
                        }

                        return responseMsg;
                    }
                }
                else if (obj.iDoctype == 5)
                {
                    // Family 5 reads the column lists of the payment table types, the same ones
                    // family 4 uses, and reorders the tables to match them.
                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_Trans_Payment')");

                    TransInsert = DataTableExtension.SetColumnsOrder(TransInsert, ds.Tables[0]);

                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_TransBody_Payment')");

                    TransBodyInsert = DataTableExtension.SetColumnsOrder(TransBodyInsert, ds.Tables[0]);

                    // Header and Body are sent under receipt parameter names but typed as the
                    // payment table types. The receipt procedure therefore receives tables laid
                    // out exactly like those in the payment branch.
                    SqlParameter[] param = new SqlParameter[]
                            {
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Trans_Receipt", TypeName = "[dbo].[t_type_Trans_Payment]", Value = TransInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransBody_Receipt", TypeName = "[dbo].[t_type_TransBody_Payment]", Value = TransBodyInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Attachment", TypeName = "[dbo].[t_type_Attachment]",IsNullable = param_Attach_NULL, Value = AttachInsert == null ? Convert.DBNull : AttachInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Int, Direction = ParameterDirection.Input, ParameterName = "@iDocType", Value = iDocType},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransFooter", TypeName = "[dbo].[t_type_TransFooter]",IsNullable = param_Footer_NULL, Value = FooterInsert == null ? Convert.DBNull : FooterInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransAdjust", TypeName = "[dbo].[t_type_TransAdjust]",IsNullable = param_Adjust_NULL, Value = AdjustInsert == null ? Convert.DBNull : AdjustInsert}
                            };

                    using (SqlConnection sqlCon = new SqlConnection(strConnection))
                    {
                        // Only the procedure name and the Header and Body parameter names set this
                        // branch apart from family 4.
                        using (SqlCommand sqlcmd = new SqlCommand("xsp_t_Ins_Trans_Receipt", sqlCon))
                        {
                            sqlcmd.CommandType = CommandType.StoredProcedure;

                            for (int i = 0; i < param.Count(); i++)
                            {
                                if (param[i].IsNullable == false)
                                { sqlcmd.Parameters.Add(param[i]); }
                            }

                            sqlcmd.Parameters.Add("@iResult", SqlDbType.Int);
                            sqlcmd.Parameters["@iResult"].Direction = ParameterDirection.Output;

                            dataAdapter = new SqlDataAdapter(sqlcmd);

                            ds = new DataSet();

                            // Fill adds the receipt procedure's result sets to the fresh DataSet
                            // created just above.
                            dataAdapter.Fill(ds);

                            string returnMessage = "";
                            if (obj.Header[0].iTransId == 0)
                            {
                                returnMessage = "Inserted successfully";
                            }
                            else
                            {
                                returnMessage = "Updated successfully";
                            }

                            if (ds.Tables.Count > 0)
                            {
                                response.Status = "Success";
                                response.MessageDescription = returnMessage;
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
                        }

                        return responseMsg;
                    }
                }
                else if (obj.iDoctype == 7)
                {
                    // Family 7 uses the opening-stock table types and procedure, with the same
                    // optional sections as families 4 and 5.
                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_Trans_OpeningStock')");

                    TransInsert = DataTableExtension.SetColumnsOrder(TransInsert, ds.Tables[0]);

                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_TransBody_OpeningStock')");

                    TransBodyInsert = DataTableExtension.SetColumnsOrder(TransBodyInsert, ds.Tables[0]);

                    // For family 7 the caller's code, such as 7010, goes out as @iDocType while
                    // the branch test used the folded 7.
                    SqlParameter[] param = new SqlParameter[]
                            {
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Trans_OpeningStock", TypeName = "[dbo].[t_type_Trans_OpeningStock]", Value = TransInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransBody_OpeningStock", TypeName = "[dbo].[t_type_TransBody_OpeningStock]", Value = TransBodyInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Attachment", TypeName = "[dbo].[t_type_Attachment]",IsNullable = param_Attach_NULL, Value = AttachInsert == null ? Convert.DBNull : AttachInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Int, Direction = ParameterDirection.Input, ParameterName = "@iDocType", Value = iDocType},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransFooter", TypeName = "[dbo].[t_type_TransFooter]",IsNullable = param_Footer_NULL, Value = FooterInsert == null ? Convert.DBNull : FooterInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransAdjust", TypeName = "[dbo].[t_type_TransAdjust]",IsNullable = param_Adjust_NULL, Value = AdjustInsert == null ? Convert.DBNull : AdjustInsert}
                            };

                    using (SqlConnection sqlCon = new SqlConnection(strConnection))
                    {
                        // Batch and InvInputs sections are not sent to the opening-stock
                        // procedure, even when the request contains them.
                        using (SqlCommand sqlcmd = new SqlCommand("xsp_t_Ins_Trans_OpeningStock", sqlCon))
                        {
                            sqlcmd.CommandType = CommandType.StoredProcedure;

                            for (int i = 0; i < param.Count(); i++)
                            {
                                if (param[i].IsNullable == false)
                                { sqlcmd.Parameters.Add(param[i]); }
                            }

                            sqlcmd.Parameters.Add("@iResult", SqlDbType.Int);
                            sqlcmd.Parameters["@iResult"].Direction = ParameterDirection.Output;

                            dataAdapter = new SqlDataAdapter(sqlcmd);

                            ds = new DataSet();

                            // Fill runs xsp_t_Ins_Trans_OpeningStock and adds one table per
                            // returned result set.
                            dataAdapter.Fill(ds);

                            string returnMessage = "";
                            if (obj.Header[0].iTransId == 0)
                            {
                                returnMessage = "Inserted successfully";
                            }
                            else
                            {
                                returnMessage = "Updated successfully";
                            }

                            if (ds.Tables.Count > 0)
                            {
                                response.Status = "Success";
                                response.MessageDescription = returnMessage;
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
                        }

                        return responseMsg;
                    }
                }
                else if (obj.iDoctype == 8)
                {
                    // Family 8 covers 8000 to 9999 plus a literal 8 and uses the stock table
                    // types. @iDocType still carries the caller's code, such as 9010.
                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_Trans_Stock')");

                    TransInsert = DataTableExtension.SetColumnsOrder(TransInsert, ds.Tables[0]);

                    ds = DataTableExtension.GetColumnName("SELECT name FROM sys.columns WHERE object_id IN(SELECT type_table_object_id FROM sys.table_types WHERE name = 't_type_TransBody_Stock')");

                    TransBodyInsert = DataTableExtension.SetColumnsOrder(TransBodyInsert, ds.Tables[0]);

                    SqlParameter[] param = new SqlParameter[]
                            {
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Trans_Stock", TypeName = "[dbo].[t_type_Trans_Stock]", Value = TransInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransBody_Stock", TypeName = "[dbo].[t_type_TransBody_Stock]", Value = TransBodyInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_Attachment", TypeName = "[dbo].[t_type_Attachment]",IsNullable = param_Attach_NULL, Value = AttachInsert == null ? Convert.DBNull : AttachInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Int, Direction = ParameterDirection.Input, ParameterName = "@iDocType", Value = iDocType},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransFooter", TypeName = "[dbo].[t_type_TransFooter]",IsNullable = param_Footer_NULL, Value = FooterInsert == null ? Convert.DBNull : FooterInsert},
                                new SqlParameter{SqlDbType = SqlDbType.Structured, Direction = ParameterDirection.Input, ParameterName = "@t_type_TransAdjust", TypeName = "[dbo].[t_type_TransAdjust]",IsNullable = param_Adjust_NULL, Value = AdjustInsert == null ? Convert.DBNull : AdjustInsert}
                            };

                    using (SqlConnection sqlCon = new SqlConnection(strConnection))
                    {
                        // The stock procedure receives the same set of parameters as families 4, 5
                        // and 7.
                        using (SqlCommand sqlcmd = new SqlCommand("xsp_t_Ins_Trans_Stock", sqlCon))
                        {
                            sqlcmd.CommandType = CommandType.StoredProcedure;

                            for (int i = 0; i < param.Count(); i++)
                            {
                                if (param[i].IsNullable == false)
                                { sqlcmd.Parameters.Add(param[i]); }
                            }

                            sqlcmd.Parameters.Add("@iResult", SqlDbType.Int);
                            sqlcmd.Parameters["@iResult"].Direction = ParameterDirection.Output;

                            dataAdapter = new SqlDataAdapter(sqlcmd);

                            ds = new DataSet();

                            // As in the other branches, Fill handles opening and closing the
                            // connection, and the using blocks dispose it afterwards.
                            dataAdapter.Fill(ds);

                            string returnMessage = "";
                            if (obj.Header[0].iTransId == 0)
                            {
                                returnMessage = "Inserted successfully";
                            }
                            else
                            {
                                returnMessage = "Updated successfully";
                            }

                            // Zero result sets from the stock procedure lead to the Failure reply
                            // in the else below.
                            if (ds.Tables.Count > 0)
                            {
                                response.Status = "Success";
                                response.MessageDescription = returnMessage;
                                response.ResultData = JsonConvert.SerializeObject(ds);

                                responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                            }

                            else
                            {
                                response.Status = "Failure";
                                response.MessageDescription = "No Data";
                                response.ResultData = JsonConvert.SerializeObject(ds);
                                // Unlike the other branches, this one does not return inside its
                                // using block. The reply stored in responseMsg is returned by the
                                // return after the if chain.
                                responseMsg = Request.CreateResponse(HttpStatusCode.OK, response);
                            }
                        }
                    }
                }
                else
                {
                    // A code that matches no branch, such as 6, calls no procedure and is rejected.
                    response.Status = "Failure";
                    response.MessageDescription = "Unknown document type";
                    // 400 Bad Request is used here, unlike the 200 sent when a database call
                    // returns no result set.
                    responseMsg = Request.CreateResponse(HttpStatusCode.BadRequest, response);
                }




                // Reached only by family 8 and by the unknown-type branch, since every other
                // branch has already returned.
                return responseMsg;
            }
            catch (Exception ex)
            {
                // The client gets only a fixed message with status Error; the exception detail
                // goes to the log instead.
                response.Status = "Error";
                response.MessageDescription = "An error occurred while processing the transaction.";


                // Status 500 is used for every exception, including input problems such as a
                // non-numeric iDoctype or an absent Header.
                responseMsg = Request.CreateResponse(HttpStatusCode.InternalServerError, response);

                // The log entry names the controller class through GetType and the method by a
                // fixed string, followed by the full exception text with its stack trace.
                log.CreateLog(this.GetType().Name + "\nMethod: Posttransaction" + " \n" + ex.ToString());

                return responseMsg;
            }
        }
    }
}
