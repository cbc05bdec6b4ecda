/*
 * The rules that the jobs rest on: where the endpoint configuration comes from, how settings load
 * and pick a language, and which paths count as project files.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Com.Lego.Flipper.Windows.Configuration;
using Com.Lego.Flipper.Windows.Configuration.Types;
using Com.Lego.Flipper.Windows.Content.Providers;
using Com.Lego.Flipper.Windows.Projects;
using Com.Lego.Flipper.Windows.Util;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Xunit;

namespace Com.Lego.Flipper.Windows.Tests
{
    /// <summary>
    /// Shares the host only to reuse its logger, settings, JSON helper and providers. Each test
    /// builds its own service instances with test options.
    /// </summary>
    [Collection("host")]
    public class RuleTests
    {
        /// <summary>
        /// Returns the same contents for every URL. Success is true only when StatusCode is 200.
        /// </summary>
        private class FakeHttpHelper : IHttpHelper
        {
            public string Contents { get; set; }
            public int StatusCode { get; set; } = 200;

            public Task<HttpResponse<string>> DownloadFile(string url, int timeoutSec)
            {
                return Task.FromResult(new HttpResponse<string> { Success = StatusCode == 200, StatusCode = StatusCode, Contents = Contents });
            }
        }

        private readonly AppHost _app;
        private readonly string _dir;

        public RuleTests(AppHost app)
        {
            _app = app;
            // xUnit creates a new instance for each test, so every test gets its own folder under
            // HOME.
            _dir = Directory.CreateDirectory(Path.Combine(app.Home, "rules-" + System.Guid.NewGuid().ToString("N"))).FullName;
        }

        private ILogger<T> Logger<T>() => _app.Get<ILogger<T>>();

        [Fact]
        public async Task EndpointConfigurationComesFromDownloadThenCacheThenBundled()
        {
            var http = new FakeHttpHelper();
            // The cache is rooted in this test's folder, so it starts empty whatever the host's
            // own cache holds.
            var cache = new DefaultEndpointConfigurationSerializer(Options.Create(new DefaultEndpointConfigurationSerializer.Options { BasePath = _dir }));
            var service = new DefaultConfigurationService(Logger<DefaultConfigurationService>(),
                Options.Create(new DefaultConfigurationService.Options { AppId = "desktopapp", DefaultLanguage = "en-us" }),
                _app.Get<ISettingsService>(), http, cache, _app.Get<IPrepackedContentProvider>(),
                _app.Get<IVariantSelectorFileProvider>(), _app.Get<IJsonHelper>(), _app.Get<IAppEnv>());

            // Nothing downloaded, nothing cached: the bundled file, which is then cached.
            var bundled = await service.GetGeneralConfigurationAsync(true);
            // Contents starts as null, which yields no usable download. With nothing cached
            // either, the bundled configuration with an empty "dynamic" object is returned.
            Assert.Empty((Newtonsoft.Json.Linq.JObject)bundled["config"]["dynamic"]);
            // The bundled text is then stored in the cache for "en-us".
            Assert.Equal("{\"dynamic\": {}, \"app-specifics\": {}}", (await cache.Load("en-us")).Trim());

            http.Contents = "{\"dynamic\": {\"from\": \"download\"}, \"app-specifics\": {}}";
            Assert.Equal("download", (string)(await service.GetGeneralConfigurationAsync(true))["config"]["dynamic"]["from"]);
            // A valid JSON download wins over the cache and is cached exactly as received.
            Assert.Equal(http.Contents, await cache.Load("en-us"));

            http.Contents = "<html>not json</html>";
            // A download that isn't JSON is rejected, and the cached copy, with "from" =
            // "download", is served instead.
            Assert.Equal("download", (string)(await service.GetGeneralConfigurationAsync(true))["config"]["dynamic"]["from"]);

            // A JSON error body is not configuration: the cached copy stays and is used.
            var cached = await cache.Load("en-us");
            http.StatusCode = 500;
            http.Contents = "{\"dynamic\": {\"from\": \"error\"}, \"app-specifics\": {}}";
            // Status 500 is rejected even though the body is valid JSON, so the cached value is
            // still "download".
            Assert.Equal("download", (string)(await service.GetGeneralConfigurationAsync(true))["config"]["dynamic"]["from"]);
            // The cache file is left unchanged by the failed download.
            Assert.Equal(cached, await cache.Load("en-us"));
        }

        [Fact]
        public async Task DownloadFromASilentServerTimesOutWithoutBlockingTheCaller()
        {
            // Port 0 lets the OS pick a free port. The listener accepts connections but never
            // reads or replies, so the request hangs.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
                var download = new DefaultHttpHelper().DownloadFile(url, 1);
                // DownloadFile returns an unfinished task at once, so the caller is not blocked
                // while waiting on the server.
                Assert.False(download.IsCompleted);
                // With a 1-second timeout, the task fails with TimeoutException rather than
                // waiting forever.
                await Assert.ThrowsAsync<System.TimeoutException>(() => download);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void SettingsLoadFromTheLegacyFileAndPickTheInstallLanguage()
        {
            var serializerOptions = new JsonSettingsSerializer.Options { Path = Path.Combine(_dir, "settings.json"), LegacyPath = Path.Combine(_dir, "legacy.json") };
            var serializer = new JsonSettingsSerializer(Logger<JsonSettingsSerializer>(), Options.Create(serializerOptions), _app.Get<IJsonHelper>());
            File.WriteAllText(serializerOptions.LegacyPath, "{\"other\": {}}");
            // A legacy file without a "usersettings" object loads as empty settings.
            Assert.Empty(serializer.Load());

            // In the legacy format, settings sit under "usersettings", each as an object with a
            // "value" field, so "k" loads as 7.
            File.WriteAllText(serializerOptions.LegacyPath, "{\"usersettings\": {\"k\": {\"value\": 7}}}");

            var settings = new DefaultSettingsService(Logger<DefaultSettingsService>(), Options.Create(new DefaultSettingsService.Options
            {
                FallbackLanguage = "en-us",
                AvailableLanguages = new[] { "en-us", "sr-rs" },
                WindowsInstallLanguage = "sr-latn-rs"
            }), serializer);
            Assert.Equal(7, settings.GetUserSetting<int>("k"));
            // The install language "sr-latn-rs" is not in the available list, yet "sr-rs" is
            // picked rather than the fallback "en-us".
            Assert.Equal("sr-rs", settings.GetUserSetting<string>("ui.language"));
            // The chosen language is saved to the new settings path, not the legacy one.
            Assert.Contains("sr-rs", File.ReadAllText(serializerOptions.Path));
        }

        [Fact]
        public void ProjectFilterKeepsExistingFilesWithAProjectExtension()
        {
            foreach (var name in new[] { "a.prj", "B.PRJ", "notes.txt" })
            {
                File.WriteAllText(Path.Combine(_dir, name), "");
            }
            // Built with the host's own AppConfiguration rather than test options.
            var filter = new DefaultProjectFileFilter(_app.Get<AppConfiguration>());
            var args = new[] { Path.Combine(_dir, "B.PRJ"), "--flag", Path.Combine(_dir, "notes.txt"), Path.Combine(_dir, "gone.prj"), Path.Combine(_dir, "a.prj") };
            // The result keeps input order: B.PRJ (upper-case extension accepted) and then a.prj.
            // "--flag", notes.txt and the missing gone.prj are dropped.
            Assert.Equal(new[] { args[0], args[4] }, filter.Apply(args));
        }
    }
}
