/*
 * Tests the Max controller, whose answers are mostly an envelope of Status, MessageDescription and
 * ResultData with ResultData holding JSON text. The helpers do the repeated work: Post builds a
 * one-line transaction, Result checks Success and parses ResultData, Saved pulls the saved id out
 * of it, Summary runs the paged search, and LogText reads today's log files. The tests save
 * transactions of several document types with optional sections, page, sort, step through and
 * delete them, check batch, serial, exchange-rate and bill balances, and check what failing
 * requests answer and log.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaRio.Tests
{
    [Collection("app")]
    public class MaxTests
    {
        private readonly Program app;

        public MaxTests(Program app)
        {
            this.app = app;
        }

        /// <summary>The envelope's ResultData, parsed, after checking that Status is Success.</summary>
        private JToken Result(JToken envelope)
        {
            Assert.Equal("Success", (string)envelope["Status"]);
            return JToken.Parse((string)envelope["ResultData"]);
        }

        /// <summary>
        /// iTransId 0 inserts and any other id updates that transaction; sSections is pasted just
        /// before the closing brace, so it must start with a comma. The body line is 10 at 2.5,
        /// which matches the default fGross of 25.
        /// </summary>
        private JToken Post(int iDoctype, int iTransId, string sNarration, string sSections = "", int iCustomer = 101, double fGross = 25)
        {
            return app.Post("Max/PostTransaction", "{\"iDoctype\":" + iDoctype + ",\"Header\":[{\"iTransId\":" + iTransId + ",\"sDocNo\":\"\",\"sDate\":\"2026-11-20\",\"iCustomer\":"
                + iCustomer + ",\"sNarration\":\"" + sNarration + "\",\"iUser\":1,\"iTag\":0}],\"Body\":[{\"iTransId\":" + iTransId
                + ",\"iProduct\":201,\"fQty\":10,\"fRate\":2.5,\"fGross\":" + fGross + "}]" + sSections + "}");
        }

        /// <summary>Today's log file: Log.cs joins its folders with backslashes, which here are part of one file name.</summary>
        internal static string LogText(string sName)
        {
            var now = DateTime.Now;
            // {day} becomes year\month\day without padding and {date} becomes yyyyMMdd; on
            // 2026-11-05, "logs\{day}\X" becomes "logs\2026\11\5\X" and "logs\SydaTor{date}.txt"
            // becomes "logs\SydaTor20261105.txt".
            return File.ReadAllText(Path.Combine(Program.sRoot, "data", sName.Replace("{day}", $"{now.Year}\\{now.Month}\\{now.Day}").Replace("{date}", now.ToString("yyyyMMdd"))));
        }

        private int Saved(JToken envelope)
        {
            // Reads the id of the first row in the saved answer's Table.
            return (int)Result(envelope)["Table"][0]["iTransId"];
        }

        private JToken Summary(int iDocType, string sSearch, int iSortCol = 0, string sSortDir = "asc", int iLength = 10, int iStart = 0)
        {
            // Result asserts Success, so a failed search fails the test right here.
            return Result(app.Json($"Max/GetTransactionSummary?DisplayLength={iLength}&DisplayStart={iStart}&SortCol={iSortCol}&SortDir={sSortDir}&Search={sSearch}&iUser=1&iDocType={iDocType}"));
        }

        [Fact]
        public void SetupReadsOfADocumentType()
        {
            Assert.Contains(Result(app.Json("Max/GetFields?iDoctype=2150")), r => (string)r["sFieldName"] == "fQty");
            Assert.Equal("VAT %", (string)Result(app.Json("Max/GetInputVariables?iDoctype=2150"))["Table"][0]["sName"]);
            Assert.NotEmpty(Result(app.Json("Max/GetLayout?iDoctype=2150")));
            var doc = (JObject)Result(app.Json("Max/GetDocSettings?iDoctype=2150"));
            // The settings come back as one object whose sections appear in this order.
            Assert.Equal(new[] { "Inputs", "Tags", "Fields", "Header", "Body" }, doc.Properties().Select(p => p.Name));
            Assert.Equal(4, doc["Body"].Count());
            var main = (JObject)Result(app.Json("Max/GetMainSettings"));
            Assert.Equal(new[] { "Tags", "Inputs", "Batch", "RMA", "Decimal" }, main.Properties().Select(p => p.Name));
            Assert.Equal(new[] { "Transactions", "Receipt" }, Result(app.Json("Max/GetMenu?iUser=2"))["Table"].Select(r => (string)r["sName"]));
        }

        [Fact]
        public void MastersProductAndUnits()
        {
            Assert.Equal("Beta Stores", (string)app.Json("Max/GetMasters?iTag=1&iType=1&search=beta&iUser=1").Single()["sName"]);
            Assert.Equal("Nos", (string)Result(app.Json("Max/GetProductDetails?iProduct=201"))["Table"][0]["sUnit"]);
            Assert.Equal(new[] { "Nos", "Box" }, Result(app.Json("Max/GetUnits?iProduct=201&iType=1&search=&iUser=1")).Select(r => (string)r["sName"]));
            // A unit search with no match answers Failure instead of an empty list.
            Assert.Equal("Failure", (string)app.Json("Max/GetUnits?iProduct=201&iType=1&search=crate&iUser=1")["Status"]);
        }

        [Fact]
        public void EveryFamilySavesUnderTheOriginalCode()
        {
            // Each listed document type is saved, then found again by its own narration with the
            // same id and document number as the save answered.
            foreach (int iDoctype in new[] { 1, 2150, 3, 4010, 6010, 5010, 7010, 8010, 9010, 4000 })
            {
                var saved = Post(iDoctype, 0, "family" + iDoctype);
                Assert.Equal("Inserted successfully", (string)saved["MessageDescription"]);
                var row = Summary(iDoctype, "family" + iDoctype)["Table"].Single();
                Assert.Equal(Saved(saved), (int)row["iTransId"]);
                Assert.Equal((string)Result(saved)["Table"][0]["sDocNo"], (string)row["sDocNo"]);
            }
            // Document type 6 is not in that list and is refused.
            var unknown = Post(6, 0, "no family");
            Assert.Equal("Failure", (string)unknown["Status"]);
            Assert.Equal("Unknown document type", (string)unknown["MessageDescription"]);
        }

        [Fact]
        public void OptionalSectionsAreSavedAndAnUpdateReplacesThem()
        {
            // One row each for Batch, InvInputs, Attachment and Footer, an empty Ref and a null
            // Extra.
            string sSections = ",\"Batch\":[{\"iProduct\":201,\"sBatch\":\"K9\",\"sSerialNo\":\"K9-1\",\"fQty\":1}],\"InvInputs\":[{\"iInputId\":1,\"fValue\":5}],"
                + "\"Attachment\":[{\"sFileName\":\"bill.pdf\",\"sPath\":\"scans\"}],\"Footer\":[{\"sName\":\"Freight\",\"fAmount\":3}],\"Ref\":[],\"Extra\":null}";
            int iId = Saved(Post(2150, 0, "sections", sSections));
            var details = (JObject)Result(app.Json($"Max/GetTransactionDetails?iTransId={iId}&iUser=1&iDocType=2150"));
            // The details answer these sections in this order; the InvInputs row comes back as
            // Bification, named after input 1 ("VAT %"), and the batch row's serial as SerialNo.
            Assert.Equal(new[] { "Header", "Body", "Batch", "Bification", "Attachment", "Footer", "SerialNo", "Reference" }, details.Properties().Select(p => p.Name));
            Assert.Equal("K9-1", (string)details["SerialNo"].Single()["sSerialNo"]);
            Assert.Equal("VAT %", (string)details["Bification"].Single()["sName"]);
            Assert.Equal("bill.pdf", (string)details["Attachment"].Single()["sFileName"]);
            Assert.Equal(3.0, (double)details["Footer"].Single()["fAmount"]);
            Assert.Empty(details["Reference"]);

            // The update sends no sections, so afterwards Batch and Footer are empty and Body
            // holds only the new line.
            var updated = Post(2150, iId, "sections v2");
            Assert.Equal("Updated successfully", (string)updated["MessageDescription"]);
            Assert.Equal(iId, Saved(updated));
            details = (JObject)Result(app.Json($"Max/GetTransactionDetails?iTransId={iId}&iUser=1&iDocType=2150"));
            Assert.Equal("sections v2", (string)details["Header"].Single()["sNarration"]);
            Assert.Single(details["Body"]);
            Assert.Empty(details["Batch"]);
            Assert.Empty(details["Footer"]);
        }

        [Fact]
        public void TransactionsArePagedSortedSearchedSteppedAndDeleted()
        {
            // Saves three transactions with gross 30, 10 and 20 in that order, so ids[0], ids[1]
            // and ids[2] hold 30, 10 and 20.
            int[] ids = new[] { 30, 10, 20 }.Select(fGross => Saved(Post(7010, 0, "browse" + fGross, fGross: fGross))).ToArray();
            // Column 5 descending with two rows per page gives 30 then 20, while Table1's iTotal
            // counts all three matches, not just the page.
            var page = Summary(7010, "browse", iSortCol: 5, sSortDir: "desc", iLength: 2);
            Assert.Equal(new[] { 30.0, 20.0 }, page["Table"].Select(r => (double)r["fAmount"]));
            Assert.Equal(3, (int)page["Table1"][0]["iTotal"]);
            // Ascending on the same column puts 10 first.
            Assert.Equal(10.0, (double)Summary(7010, "browse", iSortCol: 5, iLength: 2, iStart: 0)["Table"][0]["fAmount"]);
            Assert.Equal(ids[1], (int)Summary(7010, "browse10")["Table"].Single()["iTransId"]);

            // Starting from ids[1], iType 1 reaches ids[0], and iType 2 and 4 both reach ids[2].
            Assert.Equal(ids[0], (int)app.Json($"Max/Prev_Next_Top_DocNo?iTransID={ids[1]}&iType=1&iDocType=7010")["Table"][0]["iTransId"]);
            Assert.Equal(ids[2], (int)app.Json($"Max/Prev_Next_Top_DocNo?iTransID={ids[1]}&iType=2&iDocType=7010")["Table"][0]["iTransId"]);
            Assert.Equal(ids[2], (int)app.Json($"Max/Prev_Next_Top_DocNo?iTransID={ids[1]}&iType=4&iDocType=7010")["Table"][0]["iTransId"]);

            // iId takes a comma-separated list; ResultData is the count of deleted transactions as
            // text.
            var deleted = app.Json($"Max/DeleteTransaction?iId={ids[0]},{ids[2]}&iUser=1&iDocType=7010");
            Assert.Equal("2", (string)deleted["ResultData"]);
            Assert.Equal(ids[1], (int)Summary(7010, "browse")["Table"].Single()["iTransId"]);
            // Deleting an already deleted id answers Failure.
            Assert.Equal("Failure", (string)app.Json($"Max/DeleteTransaction?iId={ids[0]}&iUser=1&iDocType=7010")["Status"]);
        }

        [Fact]
        public void BatchBalancesAndFreeSerialNumbers()
        {
            // Stocks in two serials of batch W1 of product 202; the sale then takes out W1-1.
            Saved(Post(2150, 0, "stock in", ",\"Batch\":[{\"iProduct\":202,\"sBatch\":\"W1\",\"sSerialNo\":\"W1-1\",\"fQty\":1},{\"iProduct\":202,\"sBatch\":\"W1\",\"sSerialNo\":\"W1-2\",\"fQty\":1}]"));
            int iSale = Saved(Post(3, 0, "stock out", ",\"Batch\":[{\"iProduct\":202,\"sBatch\":\"W1\",\"sSerialNo\":\"W1-1\",\"fQty\":1}]"));

            // With iTransId 0 the balance is 2 in less 1 out, so 1; with the sale's own id, its
            // quantity is left out and the balance is 2.
            Assert.Equal(1.0, (double)Result(app.Json("Max/GetBatch?iProduct=202&iTransId=0&iUnit=3"))["Table"].Single(r => (string)r["sBatch"] == "W1")["fBalance"]);
            Assert.Equal(2.0, (double)Result(app.Json($"Max/GetBatch?iProduct=202&iTransId={iSale}&iUnit=3"))["Table"].Single(r => (string)r["sBatch"] == "W1")["fBalance"]);
            // Only W1-2 is still free, while the sale's own id sees both serials.
            Assert.Equal(new[] { "W1-2" }, Result(app.Json("Max/GetSerialNos?iProduct=202&iTransId=0&Batch=W1"))["Table"].Select(r => (string)r["sSerialNo"]));
            Assert.Equal(2, Result(app.Json($"Max/GetSerialNos?iProduct=202&iTransId={iSale}&Batch=W1"))["Table"].Count());
        }

        [Fact]
        public void ExchangeRateIsTheLatestOnOrBeforeTheDate()
        {
            // The rate on 2026-06-30 is 3.67 and from 2026-07-01 it is 3.65; before 2026 no rate
            // exists.
            Assert.Equal(3.67, (double)Result(app.Json("Max/GetExchangeRate?iCurrency=401&date=2026-06-30"))["Table"].Single()["fRate"]);
            Assert.Equal(3.65, (double)Result(app.Json("Max/GetExchangeRate?iCurrency=401&date=2026-07-01"))["Table"].Single()["fRate"]);
            Assert.Empty(Result(app.Json("Max/GetExchangeRate?iCurrency=401&date=2025-12-31"))["Table"]);
        }

        [Fact]
        public void BillsAreOpenLessOtherTransactionsAdjustments()
        {
            int iBill = Saved(Post(2150, 0, "bill", iCustomer: 102, fGross: 77));
            // The receipt's Ref row applies 50 to the bill.
            int iReceipt = Saved(Post(5010, 0, "settle", ",\"Ref\":[{\"iRefTransId\":" + iBill + ",\"fAmount\":50}]", iCustomer: 102, fGross: 50));

            var bill = Result(app.Json("Max/GetBillAdjustDetails?iDoctype=5010&iAccount=102&iTransId=0")).Single(r => (int)r["iTransId"] == iBill);
            // The bill's open amount is 77 less 50, so 27; asked on behalf of the receipt itself,
            // its own 50 is left out and 77 is open.
            Assert.Equal(27.0, (double)bill["fOpen"]);
            bill = Result(app.Json($"Max/GetBillAdjustDetails?iDoctype=5010&iAccount=102&iTransId={iReceipt}")).Single(r => (int)r["iTransId"] == iBill);
            Assert.Equal(77.0, (double)bill["fOpen"]);
            Assert.Equal(iBill, (int)Result(app.Json($"Max/GetTransactionDetails?iTransId={iReceipt}&iUser=1&iDocType=5010"))["Reference"].Single()["iRefTransId"]);
        }

        [Fact]
        public void AFailingStatementAnswersTheErrorAndSavesNothing()
        {
            // iTransId is the string "new" where a number is expected, which makes the save fail.
            var failed = app.Post("Max/PostTransaction", "{\"iDoctype\":2150,\"Header\":[{\"iTransId\":\"new\",\"sNarration\":\"rolled back\"}],\"Body\":[{\"iProduct\":201,\"fGross\":1}]}");
            Assert.Equal("Error", (string)failed["Status"]);
            // No transaction with that narration was kept, and the log holds the "mismatch"
            // message.
            Assert.Empty(Summary(2150, "rolled back")["Table"]);
            Assert.Contains("mismatch", LogText("logs\\SydaTor{date}.txt"));
        }

        [Fact]
        public void AFailingReadAnswersTheErrorAndLogsItsAction()
        {
            // A login without a name makes the read fail on the server.
            var (iStatus, body) = app.Send(System.Net.Http.HttpMethod.Post, "Max/UserLogin",
                new System.Net.Http.StringContent("{\"iType\":1}", System.Text.Encoding.UTF8, "application/json"));
            Assert.Equal(500, iStatus);
            Assert.Equal("Error", (string)body["Status"]);
            Assert.Equal("An error occurred while processing the request.", (string)body["MessageDescription"]);
            Assert.Contains("MaxController\nMethod: UserLogin\n", LogText("logs\\SydaTor{date}.txt"));
            // Besides the daily SydaTor log, the failure is written to a per-action exception log
            // in today's folder, with the missing-parameter message.
            Assert.Contains("expects parameter '@sLoginName'", LogText("logs\\{day}\\RalleLin_Exception_UserLogin.log"));
        }

        [Fact]
        public void RequestsAreAuditedAndAFailedPostIsLogged()
        {
            // Ticks make the narration unique, so the check cannot match an audit line from an
            // earlier run.
            string sMarker = "audit" + DateTime.Now.Ticks;
            // A GET is audited too; its doctype appears as "Message : 2150".
            app.Json("Max/GetFields?iDoctype=2150");
            Saved(Post(1, 0, sMarker));
            string sAudit = LogText("logs\\{day}\\RalleLin_Audit_api.log");
            Assert.Contains("Message : 2150", sAudit);
            Assert.Contains(sMarker, sAudit);

            // No Header is sent, so the save fails with a 500 and a transaction-specific message.
            var (iStatus, body) = app.Send(System.Net.Http.HttpMethod.Post, "Max/PostTransaction",
                new System.Net.Http.StringContent("{\"iDoctype\":2150,\"Body\":[]}", System.Text.Encoding.UTF8, "application/json"));
            Assert.Equal(500, iStatus);
            Assert.Equal("Error", (string)body["Status"]);
            Assert.Equal("An error occurred while processing the transaction.", (string)body["MessageDescription"]);
            // The log spells the method as "Posttransaction".
            Assert.Contains("MaxController\nMethod: Posttransaction", LogText("logs\\SydaTor{date}.txt"));
        }
    }
}
