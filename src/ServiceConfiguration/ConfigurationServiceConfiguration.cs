/*
 * Registers the configuration and user settings services with their options, and offers them to
 * the web client: getConfiguration, setUserSettings, and the userSettingsChanged notification.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Com.Lego.Flipper.Windows.ClientRpc;
using Com.Lego.Flipper.Windows.Configuration;
using Com.Lego.Flipper.Windows.Configuration.Types;
using Com.Lego.Flipper.Windows.Content;
using Com.Lego.Flipper.Windows.Util;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.ServiceConfiguration
{
    public static class ConfigurationServiceConfiguration
    {
        public static IServiceCollection AddConfigurationService(this IServiceCollection services, bool isProduction)
        {
            // Each Configure<AppConfiguration> callback runs when the options are first resolved
            // and takes AppConfiguration from the container. That singleton must therefore be
            // registered, as AppHost does.
            services.AddOptions<DefaultConfigurationService.Options>().Configure<AppConfiguration>((o, appCfg) =>
            {
                o.AppId = appCfg.AppId;
                o.DefaultLanguage = appCfg.DefaultLanguage;
            });
            services.AddOptions<DefaultSettingsService.Options>().Configure<AppConfiguration>((o, appCfg) =>
            {
                // Development mode is simply the inverse of the isProduction flag passed in.
                o.IsDev = !isProduction;
                o.AppId = appCfg.AppId;
                o.FallbackLanguage = appCfg.DefaultLanguage;
                o.AvailableLanguages = appCfg.AvailableLanguages.ToArray();
                // The installed UI culture is lowercased, for example "en-US" becomes "en-us".
                // This matches the lowercase codes used for DefaultLanguage and
                // AvailableLanguages.
                o.WindowsInstallLanguage = CultureInfo.InstalledUICulture.Name.ToLower();
            });
            services.AddOptions<JsonSettingsSerializer.Options>().Configure<IPathHelper>((o, paths) =>
            {
                // Both paths sit in the user data folder. RuleTests shows settings being read from
                // the legacy path and then written to the main one.
                o.Path = Path.Combine(paths.UserDataPath, "settings.json");
                o.LegacyPath = Path.Combine(paths.UserDataPath, "usersettings.json");
            });
            services.AddOptions<DefaultEndpointConfigurationSerializer.Options>().Configure<IPathHelper>((o, paths) =>
            {
                // HostTests writes "cache/endpoint.en-us.json" under this base path to seed the
                // endpoint configuration.
                o.BasePath = Path.Combine(paths.UserDataPath, "cache");
            });

            return services
                .AddSingleton<IConfigurationService, DefaultConfigurationService>()
                .AddSingleton<ISettingsService, DefaultSettingsService>()
                .AddSingleton<ISettingsSerializer, JsonSettingsSerializer>()
                .AddSingleton<IEndpointConfigurationSerializer, DefaultEndpointConfigurationSerializer>();
        }

        public static IApplicationBuilder UseConfigurationService(this IApplicationBuilder app)
        {
            // The services are resolved once, while the pipeline is built. The handlers below
            // close over these instances, which are singletons, so they share state with every
            // other user of them.
            var clientRpcApi = app.ApplicationServices.GetService<IClientRpcApi>();
            var configurationService = app.ApplicationServices.GetService<IConfigurationService>();
            var settingsService = app.ApplicationServices.GetService<ISettingsService>();

            clientRpcApi.AddMethod("getConfiguration", async parms =>
            {
                // The flag is optional: with no params it is false. Otherwise the first param is
                // cast to bool, and a non-boolean such as "not a flag" throws, which HostTests
                // sees as an error reply.
                var forceRefresh = parms.Count > 0 && (bool)parms[0];
                // Results travel as JSON arrays, so the configuration is wrapped in a one-element
                // array. Clients read it as result[0].
                return new JToken[] { await configurationService.GetGeneralConfigurationAsync(forceRefresh) };
            });
            clientRpcApi.AddMethod("setUserSettings", parms =>
            {
                // parms[0] must be a JSON object whose properties become setting keys, for example
                // {"ui.language": "de-de"}. Calling this with no params makes the indexer throw.
                settingsService.SetUserSettings(parms[0].ToObject<Dictionary<string, object>>());
                // The reply carries an empty result array. New values reach clients through the
                // settings observer's notification.
                return Task.FromResult(new JToken[0]);
            });

            // The observer is built with clientRpcApi, so every change made through the settings
            // service can be pushed to the connected clients.
            settingsService.AddObserver(new ClientSettingsObserver(clientRpcApi, settingsService, app.ApplicationServices.GetService<IJsonHelper>()));
            return app;
        }
    }
}
