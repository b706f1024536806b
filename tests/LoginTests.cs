/*
 * Checks the login endpoints of both controllers against the seeded users. CaltaRio/UserLogin
 * answers a bare array of user rows, while CaltaRio/UserLogin1 and Max/UserLogin answer an
 * envelope with Status, MessageDescription and ResultData, where ResultData is JSON text that has
 * to be parsed a second time. The tests also check that logins are only accepted by POST and that
 * a failing request answers a generic error while the details go to the daily log.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaRio.Tests
{
    [Collection("app")]
    public class LoginTests
    {
        private readonly Program app;

        public LoginTests(Program app)
        {
            this.app = app;
        }

        /// <summary>
        /// The values are joined into the JSON unescaped, so they must not contain quotes or
        /// backslashes.
        /// </summary>
        private static string Credentials(string sLoginName, string sPassword)
        {
            return "{\"sLoginName\":\"" + sLoginName + "\",\"sPassword\":\"" + sPassword + "\",\"iType\":1}";
        }

        [Fact]
        public void SeededUserLogsInAndWrongPasswordIsRefused()
        {
            var ok = app.Post("CaltaRio/UserLogin1", Credentials("admin", "admin@123"));
            Assert.Equal("Success", (string)ok["Status"]);
            // ResultData is a string, so it is parsed again before reading the user's name.
            Assert.Equal("Administrator", (string)JArray.Parse((string)ok["ResultData"])[0]["sName"]);

            var refused = app.Post("CaltaRio/UserLogin1", Credentials("admin", "wrong"));
            Assert.Equal("Failure", (string)refused["Status"]);
            Assert.Equal("Incorrect Username or Password", (string)refused["MessageDescription"]);
            // A refused login still answers ResultData, holding an empty array.
            Assert.Empty(JArray.Parse((string)refused["ResultData"]));
        }

        [Fact]
        public void BothControllersLogInTheSameUser()
        {
            var hrms = (JArray)app.Post("CaltaRio/UserLogin", Credentials("jthomas", "jt@2024"));
            var max = app.Post("Max/UserLogin", Credentials("jthomas", "jt@2024"));
            Assert.Equal(2, (int)hrms[0]["iUserId"]);
            Assert.Equal("Success", (string)max["Status"]);
            // Comparing the two arrays as text proves both controllers return the same rows in the
            // same form, here the row for user 2.
            Assert.Equal(hrms.ToString(), JArray.Parse((string)max["ResultData"]).ToString());
        }

        [Fact]
        public void CredentialsInTheUrlAreRefused()
        {
            // A GET with the credentials in the query string answers 405 on every login URL.
            foreach (string sUrl in new[] { "CaltaRio/UserLogin", "CaltaRio/UserLogin1", "Max/UserLogin" })
                Assert.Equal(405, app.Send(HttpMethod.Get, sUrl + "?sLoginName=admin&sPassword=admin@123&iType=1").iStatus);
        }

        [Fact]
        public void AFailingLoginAnswersAPlainErrorAndLogsTheDetails()
        {
            // The body has no login name or password, which makes the login fail on the server.
            var (iStatus, body) = app.Send(HttpMethod.Post, "CaltaRio/UserLogin1", new StringContent("{\"iType\":1}", Encoding.UTF8, "application/json"));
            Assert.Equal(500, iStatus);
            Assert.Equal("Error", (string)body["Status"]);
            Assert.Equal("An error occurred while processing the request.", (string)body["MessageDescription"]);
            // The daily SydaTor log records the controller and method on lines of their own.
            Assert.Contains("HRMSController\nMethod: UserLogin1\n", MaxTests.LogText("logs\\SydaTor{date}.txt"));
        }
    }
}
