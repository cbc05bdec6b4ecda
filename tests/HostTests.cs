/*
 * One test for each job, through the started host over HTTP and the JSON-RPC WebSocket.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Com.Lego.Flipper.Windows.Content;
using Com.Lego.Flipper.Windows.Projects;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Com.Lego.Flipper.Windows.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, so these don't race with each other or with
    /// RuleTests. Files they leave behind in the shared HOME are still seen by later tests.
    /// </summary>
    [Collection("host")]
    public class HostTests
    {
        private readonly AppHost _app;

        public HostTests(AppHost app)
        {
            _app = app;
        }

        /// <summary>
        /// Read through the host's path helper, so the tests use the same folders the host serves
        /// from and writes to.
        /// </summary>
        private string ContentPath => _app.Get<IPathHelper>().ContentPath;
        private string UserDataPath => _app.Get<IPathHelper>().UserDataPath;

        [Fact]
        public async Task ServesWebClientAndContentWithLanguageFallback()
        {
            var splash = await _app.Http.GetAsync("splash.html");
            Assert.Equal(HttpStatusCode.OK, splash.StatusCode);
            Assert.Equal("text/html", splash.Content.Headers.ContentType.MediaType);
            // An empty relative URL requests the site root.
            Assert.Contains("start page", await _app.Http.GetStringAsync(""));

            // The copy runs first so the bundled placeholder files, whose readme.txt starts with
            // "Placeholder", are present whatever earlier tests did.
            _app.Get<IPrepackedContentSynchronizer>().CopyPrepackedContent(true, false);
            Directory.CreateDirectory(Path.Combine(ContentPath, "de-de"));
            // Only x.txt and data.unknownext exist under de-de. readme.txt is left out on purpose,
            // to exercise language fallback.
            File.WriteAllText(Path.Combine(ContentPath, "de-de", "x.txt"), "german");
            File.WriteAllText(Path.Combine(ContentPath, "de-de", "data.unknownext"), "raw");
            File.WriteAllText(Path.Combine(ContentPath, "index.html"), "from the content folder");
            try
            {
                Assert.StartsWith("Placeholder", await _app.Http.GetStringAsync("en-us/readme.txt"));
                Assert.Equal("german", await _app.Http.GetStringAsync("de-de/x.txt"));
                // de-de/readme.txt is missing from de-de, yet the placeholder text comes back. A
                // miss in the requested language falls back to bundled content, and only a file
                // found nowhere, like de-de/none.txt, gives 404.
                Assert.StartsWith("Placeholder", await _app.Http.GetStringAsync("de-de/readme.txt"));
                // An index.html written to the content folder is what the host returns for
                // "index.html".
                Assert.Equal("from the content folder", await _app.Http.GetStringAsync("index.html"));
                var raw = await _app.Http.GetAsync("de-de/data.unknownext");
                // A file with an unknown extension is still served, as generic binary rather than
                // refused.
                Assert.Equal("application/octet-stream", raw.Content.Headers.ContentType.MediaType);
                Assert.Equal(HttpStatusCode.NotFound, (await _app.Http.GetAsync("de-de/none.txt")).StatusCode);
            }
            finally
            {
                // Only index.html is removed. The de-de files stay in the shared content folder
                // for later tests.
                File.Delete(Path.Combine(ContentPath, "index.html"));
            }
        }

        [Fact]
        public void PrepackedContentIsCopiedOncePerVersion()
        {
            var syncer = _app.Get<IPrepackedContentSynchronizer>();
            var readme = Path.Combine(ContentPath, "en-us", "readme.txt");
            var stray = Path.Combine(ContentPath, "stray.txt");
            syncer.CopyPrepackedContent(true, false);
            File.WriteAllText(readme, "changed");

            // A second copy with the first flag false leaves the edited readme alone, so
            // already-copied content is not rewritten.
            syncer.CopyPrepackedContent(false, false);
            Assert.Equal("changed", File.ReadAllText(readme));

            File.WriteAllText(stray, "");
            // With both flags true, the readme is restored to the placeholder and the stray file,
            // which is not part of the bundle, is deleted.
            syncer.CopyPrepackedContent(true, true);
            Assert.StartsWith("Placeholder", File.ReadAllText(readme));
            Assert.False(File.Exists(stray));
        }

        [Fact]
        public async Task AnswersRequestsAndErrorsOverWebSocket()
        {
            // The values asserted below, dynamic.d = 2 and the app-specific "a.b" = 1, come from
            // this cached file for "en-us".
            Directory.CreateDirectory(Path.Combine(UserDataPath, "cache"));
            File.WriteAllText(Path.Combine(UserDataPath, "cache", "endpoint.en-us.json"), "{\"dynamic\": {\"d\": 2}, \"app-specifics\": {\"a.b\": 1}}");
            using (var client = await _app.ConnectAsync())
            {
                var response = await client.CallAsync("getConfiguration", true);
                Assert.Null(response["error"]);
                var cfg = (JObject)response["result"][0];
                Assert.Equal("win10i", (string)cfg["host"]["model"]);
                Assert.Equal("en-us", (string)cfg["userSettings"]["ui.language"]["value"]);
                Assert.Equal("desktopapp", (string)cfg["config"]["AppId"]);
                Assert.Equal(2, (int)cfg["config"]["dynamic"]["d"]);
                // The app-specific key "a.b" appears as nested config.a.b, so dotted keys become
                // nested objects: value 1 is read at cfg["config"]["a"]["b"].
                Assert.Equal(1, (int)cfg["config"]["a"]["b"]);

                // An unknown method gets an error reply that names the method and has no result.
                var unknown = await client.CallAsync("noSuchMethod");
                Assert.Null(unknown["result"]);
                Assert.Contains("noSuchMethod", (string)unknown["error"]["message"]);

                // The string can't be cast to bool in the getConfiguration handler. The exception
                // comes back to the client as an error reply.
                var failing = await client.CallAsync("getConfiguration", "not a flag");
                Assert.NotNull(failing["error"]);
            }
        }

        [Fact]
        public async Task UserSettingsAreSavedAndSentToEveryClient()
        {
            using (var setter = await _app.ConnectAsync())
            using (var other = await _app.ConnectAsync())
            {
                // A round trip on each socket first makes sure both connections are fully set up
                // on the host before the change is sent out.
                await setter.CallAsync("getFilesToOpen");
                await other.CallAsync("getFilesToOpen");
                try
                {
                    var response = await setter.CallAsync("setUserSettings", new JObject { ["ui.language"] = "de-de" });
                    Assert.Empty((JArray)response["result"]);
                    // The other client sent nothing, yet it receives the notification. params[0]
                    // holds each setting as an object with a "value" field.
                    var changed = await other.ReceiveAsync(p => (string)p["method"] == "userSettingsChanged");
                    Assert.Equal("de-de", (string)changed["params"][0]["ui.language"]["value"]);
                    // The change is also written to settings.json in the user data folder.
                    Assert.Equal("de-de", (string)JObject.Parse(File.ReadAllText(Path.Combine(UserDataPath, "settings.json")))["ui.language"]);
                }
                finally
                {
                    // English is restored so later tests, such as the getConfiguration test
                    // expecting "en-us", still pass.
                    await setter.CallAsync("setUserSettings", new JObject { ["ui.language"] = "en-us" });
                }
            }
        }

        [Fact]
        public async Task FilesFromTheCommandLineAndDroppedReachTheWebClient()
        {
            var dir = Directory.CreateDirectory(Path.Combine(_app.Home, "cmdline")).FullName;
            var first = Path.Combine(dir, "a.prj");
            var second = Path.Combine(dir, "B.PRJ");
            var deleted = Path.Combine(dir, "c.prj");
            File.WriteAllBytes(first, new byte[] { 1, 2, 3 });
            File.WriteAllText(second, "second");
            File.WriteAllText(deleted, "");
            using (var client = await _app.ConnectAsync())
            {
                // Emptying the queue first means only the files queued below are returned.
                await client.CallAsync("getFilesToOpen");
                // LoadProjectsFromCommandLine is a private static method of Program, so it is
                // called through reflection with the arguments and the host's services.
                typeof(Program).GetMethod("LoadProjectsFromCommandLine", BindingFlags.NonPublic | BindingFlags.Static)
                               .Invoke(null, new object[] { new[] { first, "--flag", second, deleted }, _app.Host.Services });
                // Waits for the filesToOpen notification, which shows clients are told when files
                // are queued.
                await client.ReceiveAsync(p => (string)p["method"] == "filesToOpen");
                // c.prj is deleted after being queued but before it is fetched.
                File.Delete(deleted);

                var files = (JArray)(await client.CallAsync("getFilesToOpen"))["result"];
                // Only a.prj and B.PRJ come back, in argument order. "--flag" is not a project
                // file, and c.prj no longer exists.
                Assert.Equal(new[] { first, second }, files.Select(f => (string)f["path"]));
                // "data" is the file's bytes in base64: {1, 2, 3} becomes "AQID".
                Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 3 }), (string)files[0]["data"]);
                // A second call returns an empty array, so each queued file is handed out once.
                Assert.Empty((JArray)(await client.CallAsync("getFilesToOpen"))["result"]);

                // Dropped files pass through the same filter, so "--flag" is left out and only
                // B.PRJ is queued.
                _app.Get<IFileDropHandler>().HandleFileDrop(new[] { "--flag", second });
                files = (JArray)(await client.CallAsync("getFilesToOpen"))["result"];
                Assert.Equal(new[] { second }, files.Select(f => (string)f["path"]));
            }
        }
    }
}
