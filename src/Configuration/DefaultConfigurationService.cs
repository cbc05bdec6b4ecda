/*
 * Supplies the endpoint configuration and the combined startup configuration for the web client.
 * Endpoint JSON comes from the first of three sources that yields parseable text: a download keyed
 * by app id, platform, entry-assembly version and language, then the on-disk cache, then a bundled
 * asset. The chosen text is written back to the cache and kept in _endpointConfiguration until a
 * forced refresh clears it. GetGeneralConfigurationAsync then loads the embedded app config,
 * overlays the endpoint "dynamic" and "app-specifics" sections, and wraps the result with host
 * facts and the current user settings.
 */
using Com.Lego.Flipper.Windows.Configuration.Types;
using Com.Lego.Flipper.Windows.Content.Providers;
using Com.Lego.Flipper.Windows.Util;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Windows.Globalization;

namespace Com.Lego.Flipper.Windows.Configuration
{
    internal class DefaultConfigurationService : IConfigurationService
    {
        public class Options
        {
            public string AppId { get; set; }
            public string DefaultLanguage { get; set; }
        }
        private readonly ILogger _logger;
        private readonly Options _opts;
        private readonly ISettingsService _settingsService;
        private readonly IHttpHelper _httpHelper;
        private readonly IEndpointConfigurationSerializer _epSerializer;
        private readonly IVariantSelectorFileProvider _variantSelectorFileProvider;
        private readonly IJsonHelper _jsonHelper;
        private readonly IAppEnv _appEnv;
        private readonly IPrepackedContentProvider _resourceProvider;
        /// <summary>
        /// Memoized endpoint configuration. Null means not loaded yet, cleared by a forced refresh,
        /// or every source failed; in each case the next call tries again.
        /// </summary>
        private JObject _endpointConfiguration;
        /// <summary>
        /// Read once per instance from the Windows geographic region. It picks the download host
        /// and is reported as the host region.
        /// </summary>
        private string _region = new GeographicRegion().CodeTwoLetter;

        public DefaultConfigurationService(ILogger<DefaultConfigurationService> logger, IOptions<Options> opts, ISettingsService settingsService, IHttpHelper httpHelper, IEndpointConfigurationSerializer epSerializer, IPrepackedContentProvider resourceProvider, IVariantSelectorFileProvider variantSelectorFileProvider, IJsonHelper jsonHelper, IAppEnv appEnv)
        {
            _logger = logger;
            _opts = opts.Value;
            _settingsService = settingsService;
            _httpHelper = httpHelper;
            _epSerializer = epSerializer;
            _resourceProvider = resourceProvider;
            _variantSelectorFileProvider = variantSelectorFileProvider;
            _jsonHelper = jsonHelper;
            _appEnv = appEnv;
        }
        private string GetVersion()
        {
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            return $"{version.Major}.{version.Minor}.{version.Build}";
        }
        private bool IsInChina(string region)
        {
            string[] cRegions = { "cn", "hk" };
            // Case-insensitive test, so "CN" and "hk" both match.
            return new[] { region.ToLower() }.Intersect(cRegions).Any();
        }
        private string GetEndpointConfigurationUrl(string lang, string region)
        {
            var host = IsInChina(region) ? "endpoints-cn.example/v2" : "endpoints.example/v2";
            var appId = _opts.AppId.ToLower();
            var platform = _appEnv.Platform;
            var version = GetVersion();
            return $"https://{host}/{appId}/{platform}/{version}/{lang}";
        }

        private async Task<string> DownloadEndpointConfigurationAsync(string lang, string region)
        {
            try
            {
                var url = GetEndpointConfigurationUrl(lang, region);
                _logger.LogInformation($"Downloading EP cfg from {url}");
                var res = await _httpHelper.DownloadFile(url, 10);
                if (!res.Success)
                {
                    _logger.LogWarning($"EP config download failed with {res.StatusCode} from {url}");
                    // An error body is never taken as configuration, so the next source is tried.
                    return null;
                }
                // GetEndpointConfiguration keeps the body only if it is non-blank JSON that parses.
                return res.Contents;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to download EP config");
                // Any exception, including one from building the URL, becomes null, so the next
                // source is tried.
                return null;
            }
        }

        private Task<string> GetCachedEndpointConfigurationAsync(string lang)
        {
            return _epSerializer.Load(lang);
        }

        private Task<string> GetBundledEndpointConfigurationAsync(string lang)
        {
            var file = _resourceProvider.GetFileInfo($"assets/variantselector/defaultconfigurationendpoint/{_appEnv.Platform}/{lang}.json");
            // A missing asset yields null, which the caller treats as this source having nothing.
            if (file.Exists)
            {
                using (var reader = new StreamReader(file.CreateReadStream()))
                {
                    return Task.FromResult(reader.ReadToEnd());
                }
            }
            return Task.FromResult<string>(null);
        }

        private async Task<JObject> GetEndpointConfiguration(string lang, string region)
        {
            // Each source is wrapped in a lambda so it runs only when every earlier one gave
            // nothing usable: network first, then cache, then bundled.
            foreach (var f in new Func<Task<string>>[] {
                () => DownloadEndpointConfigurationAsync(lang, region),
                () => GetCachedEndpointConfigurationAsync(lang),
                () => GetBundledEndpointConfigurationAsync(lang)
            })
            {
                var str = await f();
                // Blank text and the literal "null" count as no result and are never parsed.
                if (!string.IsNullOrWhiteSpace(str) && str != "null")
                {
                    if (TryParseJson(str, out var jobj))
                    {
                        // The chosen text is saved under this language whatever its source, so a
                        // later offline start finds it in the cache.
                        await _epSerializer.Save(lang, str);
                        return jobj;
                    }
                }
            }
            return null;
        }

        private bool TryParseJson(string json, out JObject obj)
        {
            try
            {
                obj = JObject.Parse(json);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to deserialize endpoint configuration");
            }
            obj = null;
            return false;
        }

        public async Task<JObject> GetEndpointConfigurationAsync()
        {
            if (_endpointConfiguration == null)
            {
                // The language comes from the ui.language setting, which the settings service
                // fills when it is constructed.
                var lang = _settingsService.GetUserSetting("ui.language", _opts.DefaultLanguage);
                _endpointConfiguration = await GetEndpointConfiguration(lang, _region);
            }
            if (_endpointConfiguration == null) // if no other EP configuration is found, use the bundled one for the default language.
            {
                var str = await GetBundledEndpointConfigurationAsync(_opts.DefaultLanguage);
                // If the bundled file for the default language is also missing, the null text
                // fails to parse and the field stays null.
                TryParseJson(str, out _endpointConfiguration);
            }

            return _endpointConfiguration;
        }

        private JObject LoadAppConfig()
        {
            // The using block disposes the embedded resource stream. A fresh copy is parsed on
            // every call, so the changes made below never carry over between calls.
            using (var sr = new StreamReader(_variantSelectorFileProvider.LoadAppConfigRaw()))
            {
                return JObject.Load(new JsonTextReader(sr));
            }
        }

        public async Task<JObject> GetGeneralConfigurationAsync(bool forceRefresh)
        {
            // Clearing the memo makes the next lookup retry all three sources, starting with the
            // download.
            if (forceRefresh) _endpointConfiguration = null;
            JObject epConfig = await GetEndpointConfigurationAsync();

            JObject appConfig = LoadAppConfig();
            // "dynamic" is replaced wholesale by the endpoint's section rather than merged.
            appConfig["dynamic"] = epConfig["dynamic"];

            // The "as JObject" cast passes null whenever "app-specifics" is missing or is not an
            // object.
            appConfig.DotMerge(epConfig["app-specifics"] as JObject);

            // HostVersion carries the full four-part version, unlike the three-part one in the
            // URL. CurrentLanguage is read from settings again on every call.
            var hostConfig = new HostConfiguration
            {
                CurrentLanguage = _settingsService.GetUserSetting("ui.language", _opts.DefaultLanguage),
                DeviceType = "desktop",
                HasUSB = true,
                HostVersion = Assembly.GetEntryAssembly().GetName().Version.ToString(),
                Model = _appEnv.Platform,
                Platform = "windows",
                SupportsReleaseChannels = false,
                Region = _region,
            };

            var userSettings = _settingsService.GetCurrentSettings();

            // The result has the shape {"host": ..., "userSettings": ..., "config": ...}, with
            // host facts and settings converted by the JSON helper.
            var combined = new JObject
            {
                ["host"] = _jsonHelper.ToJObject(hostConfig, true),
                ["userSettings"] = _jsonHelper.ToJObject(userSettings, true),
                ["config"] = appConfig
            };

            return combined;
        }
    }
}
