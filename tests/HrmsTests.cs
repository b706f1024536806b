/*
 * Drives the HRMS endpoints under the CaltaRio route of the running back end over HTTP, using the
 * shared Program fixture. It covers public holidays, weekly offs, leave types, employee and menu
 * reads, leave applications with an uploaded file and their approval, and chat messages with their
 * summaries and notifications. Most tests write their own rows, read them back through the
 * matching Get endpoint and, where a delete endpoint exists, remove them again. Each test works in
 * its own year (2030 to 2033), so its year- and date-filtered reads only see the rows it wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaRio.Tests
{
    /// <summary>
    /// Every test class in the "app" collection gets the same Program instance, and xUnit runs the
    /// classes of one collection one after another, so all of them share one server and one
    /// database.
    /// </summary>
    [Collection("app")]
    public class HrmsTests
    {
        private readonly Program app;

        /// <summary>
        /// xUnit passes in the collection fixture; the tests only read it.
        /// </summary>
        public HrmsTests(Program app)
        {
            this.app = app;
        }

        /// <summary>
        /// Builds the multipart body PostLeaveApp reads: the application JSON in a part named
        /// "LeaveApplication" and, when a file name is given, a "file" part holding the text
        /// "doctor's note", which the upload test later reads back from disk.
        /// </summary>
        private static MultipartFormDataContent LeaveForm(string sJson, string sFileName = null)
        {
            var form = new MultipartFormDataContent { { new StringContent(sJson), "LeaveApplication" } };
            if (sFileName != null)
                form.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes("doctor's note")), "file", sFileName);
            return form;
        }

        [Fact]
        public void PublicHolidayIsRecordedListedAndDeleted()
        {
            // The post answers the holiday's date as a yyyyMMdd number, so "2030-01-01" gives
            // 20300101, the same key DeletePublicHolidays takes below.
            Assert.Equal(20300101, (int)app.Post("CaltaRio/PostPublicHolidays", "{\"sName\":\"New Year\",\"sDate\":\"2030-01-01\",\"iUser\":1}"));
            Assert.Equal("New Year", (string)app.Json("CaltaRio/GetPublicHolidays?iYear=2030&iUserId=1&iType=1")[0]["sName"]);
            // A range ending on 2030-01-01 still finds the holiday, so the end date counts as
            // inside the range; the next range starts a day later and finds nothing.
            Assert.Single(app.Json("CaltaRio/GetPublicHolidays_Date?sFDate=2029-12-31&sTDate=2030-01-01&iUserId=1&iType=1"));
            Assert.Empty(app.Json("CaltaRio/GetPublicHolidays_Date?sFDate=2030-01-02&sTDate=2030-12-31&iUserId=1&iType=1"));
            // The delete answers the number of rows removed.
            Assert.Equal(1, (int)app.Send(HttpMethod.Delete, "CaltaRio/DeletePublicHolidays?iDate=20300101&iUser=1&iType=1").body);
            Assert.Empty(app.Json("CaltaRio/GetPublicHolidays?iYear=2030&iUserId=1&iType=1"));
        }

        [Fact]
        public void WeeklyOffIsSavedShownAndDeleted()
        {
            // PostWeeklyOff answers the iSINo it was sent, and fDay 0.5 marks a half day.
            Assert.Equal(7, (int)app.Post("CaltaRio/PostWeeklyOff", "{\"sDay\":\"Saturday\",\"fDay\":0.5,\"iSINo\":7}"));
            // Single throws if no row or more than one row has iSINo 7, so a leftover row from an
            // earlier run fails here.
            var saved = app.Json("CaltaRio/GetWeeklyOff?iUserId=1&iType=1").Single(r => (int)r["iSINo"] == 7);
            Assert.Equal("Saturday", (string)saved["sDay"]);
            Assert.Equal(0.5, (double)saved["fDay"]);
            Assert.Equal(1, (int)app.Send(HttpMethod.Delete, "CaltaRio/DeleteWeeklyOff?iSINo=7").body);
            Assert.DoesNotContain(app.Json("CaltaRio/GetWeeklyOff?iUserId=1&iType=1"), r => (int)r["iSINo"] == 7);
        }

        [Fact]
        public void LeaveTypesEmployeeAndMenuAreRead()
        {
            // The whole sequence is compared, so the seeded leave types must come back in exactly
            // this order.
            Assert.Equal(new[] { "Casual Leave", "Sick Leave", "Earned Leave" }, app.Json("CaltaRio/GetLeaveType?iUserId=1&iType=1").Select(r => (string)r["sName"]));
            Assert.Equal("John Thomas", (string)app.Json("CaltaRio/GetEmployeeDetails?iUserId=2&iType=1")[0]["sName"]);
            Assert.Contains(app.Json("CaltaRio/GetMenu?iUId=1&iType=1"), r => (string)r["sMenu"] == "Leave Approval");
        }

        [Fact]
        public void LeaveApplicationIsSavedWithItsFileUpdatedAndDeleted()
        {
            // The %ID%, %WHY% and %DAYS% placeholders are filled in with Replace, so the insert
            // and the update send the same application; iTransId 0 asks for a new one.
            string sApp = "{\"iTransId\":%ID%,\"iEmployee\":3,\"iLeaveType\":1,\"sReason\":\"%WHY%\",\"sFromDate\":\"2031-03-02\",\"sToDate\":\"2031-03-03\","
                + "\"fNoOfDays\":1.5,\"sTelephone\":\"\",\"sMob\":\"\",\"sEmail\":\"\",\"sFileName\":\"\",\"iUser\":3,\"CreatedDate\":\"2031-03-01\",\"Body\":[%DAYS%]}";
            // Two day rows, the second with iHalfDay 1, which is read back in the same order
            // below.
            string sDays = "{\"sDate\":\"2031-03-02\",\"iHalfDay\":0,\"iType\":\"1\"},{\"sDate\":\"2031-03-03\",\"iHalfDay\":1,\"iType\":\"1\"}";
            // The insert answers the new transaction id.
            int iId = (int)app.Send(HttpMethod.Post, "CaltaRio/PostLeaveApp", LeaveForm(sApp.Replace("%ID%", "0").Replace("%WHY%", "Family").Replace("%DAYS%", sDays), "note.txt")).body;
            Assert.True(iId > 0);
            // Path.Combine adds separators only between the root, "data" and the rest; the rest
            // keeps its backslashes as written and uses today's date, the day the upload was
            // stored.
            string sSaved = Path.Combine(Program.sRoot, "data", $"uploads\\{DateTime.Now.Year}\\{DateTime.Now.Month}\\{DateTime.Now.Day}\\{iId}\\note.txt");
            Assert.Equal("doctor's note", File.ReadAllText(sSaved));

            // Looks the application up by id with year and employee 0; the answer holds the header
            // rows in Table and the day rows in Table1.
            var got = app.Json($"CaltaRio/GetLeaveApp?iTransId={iId}&iYear=0&iEmployee=0&iUser=3&iType=1");
            Assert.Equal("Family", (string)got["Table"][0]["sReason"]);
            Assert.Equal(new[] { 0, 1 }, got["Table1"].Select(d => (int)d["iHalfDay"]));

            // The update sends the same id, a new reason, one day instead of two and no file part.
            string sUpdate = sApp.Replace("%ID%", iId.ToString()).Replace("%WHY%", "Travel").Replace("%DAYS%", "{\"sDate\":\"2031-03-02\",\"iHalfDay\":0,\"iType\":\"1\"}");
            Assert.Equal(iId, (int)app.Send(HttpMethod.Post, "CaltaRio/PostLeaveApp", LeaveForm(sUpdate)).body);
            // This time the lookup goes by year and employee with id 0; Single proves the update
            // changed the existing application rather than adding a second one for employee 3 in
            // 2031.
            got = app.Json($"CaltaRio/GetLeaveApp?iTransId=0&iYear=2031&iEmployee=3&iUser=3&iType=1");
            Assert.Equal("Travel", (string)got["Table"].Single()["sReason"]);
            // The update replaced the two earlier day rows with its one row.
            Assert.Single(got["Table1"]);

            Assert.Equal(1, (int)app.Send(HttpMethod.Delete, $"CaltaRio/DeleteLeaveApp?iTransId={iId}&iUser=3&iType=1").body);
            Assert.Empty(app.Json($"CaltaRio/GetLeaveApp?iTransId={iId}&iYear=0&iEmployee=0&iUser=3&iType=1")["Table"]);
        }

        [Fact]
        public void LeaveApplicationWithoutDaysAnswersTheErrorAndSavesNothing()
        {
            // The form carries no Body array and none of most other fields.
            var (iStatus, body) = app.Send(HttpMethod.Post, "CaltaRio/PostLeaveApp", LeaveForm("{\"iTransId\":0,\"iEmployee\":2,\"sFromDate\":\"2032-05-05\"}"));
            Assert.Equal(500, iStatus);
            // TrimEnd('.') makes the check hold whether or not the returned message ends in a full
            // stop.
            Assert.Equal("Object reference not set to an instance of an object", ((string)body).TrimEnd('.'));
            // Nothing is left behind for employee 2 in 2032.
            Assert.Empty(app.Json("CaltaRio/GetLeaveApp?iTransId=0&iYear=2032&iEmployee=2&iUser=2&iType=1")["Table"]);
        }

        [Fact]
        public void PendingLeaveIsApprovedOnce()
        {
            string sApp = "{\"iTransId\":0,\"iEmployee\":2,\"iLeaveType\":3,\"sReason\":\"Vacation\",\"sFromDate\":\"2033-08-01\",\"sToDate\":\"2033-08-01\","
                + "\"fNoOfDays\":1,\"sTelephone\":\"\",\"sMob\":\"\",\"sEmail\":\"\",\"sFileName\":\"\",\"iUser\":2,\"Body\":[{\"sDate\":\"2033-08-01\",\"iHalfDay\":0,\"iType\":\"3\"}]}";
            // No file name is passed, so the form has no file part.
            int iId = (int)app.Send(HttpMethod.Post, "CaltaRio/PostLeaveApp", LeaveForm(sApp)).body;
            // The new application shows up as pending for user 1.
            Assert.Contains(app.Json("CaltaRio/GetLeaveAppApproval?iUser=1&iType=1"), r => (int)r["iTransId"] == iId);

            // iAuth 1 with remarks answers the application's id.
            Assert.Equal(iId, (int)app.Post($"CaltaRio/LeaveAppAuthorization?iTransId={iId}&iAuth=1&sRemarks=Enjoy&iUser=1&iType=1", ""));
            Assert.DoesNotContain(app.Json("CaltaRio/GetLeaveAppApproval?iUser=1&iType=1"), r => (int)r["iTransId"] == iId);
            Assert.Equal("Enjoy", (string)app.Json($"CaltaRio/GetLeaveApp?iTransId={iId}&iYear=0&iEmployee=0&iUser=2&iType=1")["Table"][0]["sRemarks"]);
            // A second decision on the same application answers 0.
            Assert.Equal(0, (int)app.Post($"CaltaRio/LeaveAppAuthorization?iTransId={iId}&iAuth=2&sRemarks=&iUser=1&iType=1", ""));
        }

        [Fact]
        public void ChatMessageIsShownSummarisedNotifiedAndMarkedRead()
        {
            // The post answers the new message's id.
            int iId = (int)app.Post("CaltaRio/PostChat", "{\"iFrom\":1,\"iTo\":3,\"sMessage\":\"Audit at noon\",\"iType\":1,\"sTime\":\"09:30\"}");
            // The message is read with iFrom 3 and iTo 1, the reverse of how it was sent; sSearch
            // "noon" finds it, while "lunch" in the next call finds nothing.
            Assert.Equal("Audit at noon", (string)app.Json("CaltaRio/GetChatDetails?iDisplayLength=10&iDisplayStart=0&sSearch=noon&iFrom=3&iTo=1&iType=1")["Table"][0]["sMessage"]);
            Assert.Empty(app.Json("CaltaRio/GetChatDetails?iDisplayLength=10&iDisplayStart=0&sSearch=lunch&iFrom=3&iTo=1&iType=1")["Table"]);

            // The group query is JSON in one URL-encoded query parameter; iMaxId is int.MaxValue
            // (2147483647), the largest value an int can take.
            string sGroups = WebUtility.UrlEncode("{\"Details\":[{\"iGroupId\":1,\"iMaxId\":2147483647}],\"sSearch\":\"Admin\",\"iDisplayLength\":10,\"iDisplayStart\":0,\"iUser\":3}");
            var summary = app.Json("CaltaRio/GetChatSummary?json=" + sGroups)["Table"].Single();
            // The summary row reports the new message as its latest id and one message still
            // unread.
            Assert.Equal(iId, (int)summary["iMaxId"]);
            Assert.Equal(1, (int)summary["iUnread"]);
            Assert.Contains(app.Json("CaltaRio/GetNotification?json=" + sGroups)["Table"], r => (int)r["iId"] == iId);

            // UpdateNotification is called with GET and answers 1; afterwards the message no
            // longer appears among the notifications.
            Assert.Equal(1, (int)app.Json($"CaltaRio/UpdateNotification?iMaxId={iId}&iFrom=1&iTo=3&iType=1"));
            Assert.DoesNotContain(app.Json("CaltaRio/GetNotification?json=" + sGroups)["Table"], r => (int)r["iId"] == iId);
        }

        [Fact]
        public void ChatListFindsPeopleAndGroupsAndGroupMembers()
        {
            // Searching "HR" as user 3 finds one entry, the group "HR Team", which the list marks
            // with iType 2.
            var found = app.Json("CaltaRio/GetChatList?sSearch=HR&iUser=3")["Table"];
            Assert.Equal("HR Team", (string)found.Single()["sName"]);
            Assert.Equal(2, (int)found.Single()["iType"]);
            // Group 1 has three members.
            Assert.Equal(3, app.Json("CaltaRio/GetGroupEmployeeList?iId=1&iUser=3")["Table"].Count());
        }
    }
}
