/*
 * Serves as the xUnit collection fixture that all test classes share. Its constructor finds the
 * repository root by start.sh, starts the back end through bash with its output in data/start.log,
 * and polls the swagger page until it answers with success, the process exits, or five minutes
 * pass. The helpers block on the async HttpClient calls and parse the answers as JSON for the
 * tests. Dispose stops the server when the collection is done. SwaggerTests checks the generated
 * docs and page for both controllers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaltaRio.Tests
{
    /// <summary>
    /// Starts the back end with the README's start command once for all tests, and stops it at the end.
    /// </summary>
    public sealed class Program : IDisposable
    {
        /// <summary>
        /// Walks up from the test binaries' folder until a folder holds start.sh; if none does, dir
        /// becomes null and reading FullName throws, which fails the fixture.
        /// </summary>
        public static readonly string sRoot = FindRoot();
        /// <summary>
        /// Every request gets up to two minutes before it times out.
        /// </summary>
        public readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/"), Timeout = TimeSpan.FromMinutes(2) };
        private readonly Process process;

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "start.sh")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public Program()
        {
            Directory.CreateDirectory(Path.Combine(sRoot, "data"));
            // exec replaces bash with start.sh, so process.Id is the script's own process, which
            // Dispose signals; data is created first because the output is redirected into it.
            process = Process.Start(new ProcessStartInfo("bash", "-c \"exec ./start.sh > data/start.log 2>&1\"") { WorkingDirectory = sRoot });
            var deadline = DateTime.Now.AddMinutes(5);
            while (true)
            {
                try
                {
                    if (Http.GetAsync("swagger").Result.IsSuccessStatusCode)
                        break;
                }
                catch (Exception) when (DateTime.Now < deadline && !process.HasExited)
                {
                }
                // A non-success answer also reaches this check; on timeout or exit the start log
                // goes into the error.
                if (DateTime.Now > deadline || process.HasExited)
                    throw new Exception("the back end did not start: " + File.ReadAllText(Path.Combine(sRoot, "data", "start.log")));
                Thread.Sleep(1000);
            }
        }

        public string Get(string sUrl)
        {
            // GetStringAsync throws on a non-success status, so Get and Json only suit calls
            // expected to succeed; tests use Send to check error statuses.
            return Http.GetStringAsync(sUrl).Result;
        }

        public JToken Json(string sUrl)
        {
            return JToken.Parse(Get(sUrl));
        }

        /// <summary>Sends the request and answers its status code and parsed body.</summary>
        public (int iStatus, JToken body) Send(HttpMethod method, string sUrl, HttpContent content = null)
        {
            var response = Http.SendAsync(new HttpRequestMessage(method, sUrl) { Content = content }).Result;
            // The body is parsed whatever the status, so even error answers must be JSON.
            return ((int)response.StatusCode, JToken.Parse(response.Content.ReadAsStringAsync().Result));
        }

        public JToken Post(string sUrl, string sJson)
        {
            return Send(HttpMethod.Post, sUrl, new StringContent(sJson, System.Text.Encoding.UTF8, "application/json")).body;
        }

        public void Dispose()
        {
            // Asks the server to stop with SIGTERM, waits up to 30 seconds, then kills the whole
            // process tree.
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            if (!process.WaitForExit(30000))
                process.Kill(true);
        }
    }

    /// <summary>
    /// Binds the "app" collection name to Program, so xUnit creates one instance for every class
    /// marked [Collection("app")] and disposes it after the last of them.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<Program>
    {
    }

    [Collection("app")]
    public class SwaggerTests
    {
        private readonly Program app;

        public SwaggerTests(Program app)
        {
            this.app = app;
        }

        [Fact]
        public void DocsAndPageListTheActionsOfBothControllers()
        {
            // The generated docs list each path with its HTTP method, tag and parameters.
            var paths = JObject.Parse(app.Get("swagger/docs/v1"))["paths"];
            Assert.Equal("Login", (string)paths["/CaltaRio/UserLogin"]["post"]["tags"][0]);
            Assert.Equal("Max", (string)paths["/Max/PostTransaction"]["post"]["tags"][0]);
            // PostTransaction takes its transaction in the request body.
            Assert.Equal("body", (string)paths["/Max/PostTransaction"]["post"]["parameters"][0]["in"]);
            string sPage = app.Get("swagger");
            // The "<" right after each path shows that the path ends there in the page's text and
            // is not just the start of a longer one.
            Assert.Contains("POST /CaltaRio/UserLogin<", sPage);
            Assert.Contains("POST /Max/PostTransaction<", sPage);
        }
    }
}
