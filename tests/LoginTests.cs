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

        [Fact]
        public void SeededUserLogsInAndWrongPasswordIsRefused()
        {
            var ok = JObject.Parse(app.Get("CaltaRio/UserLogin1?sLoginName=admin&sPassword=admin@123&iType=1"));
            Assert.Equal("Success", (string)ok["Status"]);
            Assert.Equal("Administrator", (string)JArray.Parse((string)ok["ResultData"])[0]["sName"]);

            var refused = JObject.Parse(app.Get("CaltaRio/UserLogin1?sLoginName=admin&sPassword=wrong&iType=1"));
            Assert.Equal("Failure", (string)refused["Status"]);
            Assert.Equal("Incorrect Username or Password", (string)refused["MessageDescription"]);
            Assert.Empty(JArray.Parse((string)refused["ResultData"]));
        }

        [Fact]
        public void BothControllersLogInTheSameUser()
        {
            var hrms = JArray.Parse(app.Get("CaltaRio/UserLogin?sLoginName=jthomas&sPassword=jt@2024&iType=1"));
            var max = JObject.Parse(app.Get("Max/UserLogin?sLoginName=jthomas&sPassword=jt@2024&iType=1"));
            Assert.Equal(2, (int)hrms[0]["iUserId"]);
            Assert.Equal("Success", (string)max["Status"]);
            Assert.Equal(hrms.ToString(), JArray.Parse((string)max["ResultData"]).ToString());
        }
    }
}
