/*
 * Keeps user settings in a concurrent dictionary loaded once from the serializer. Every change
 * writes the whole dictionary back and then tells each registered observer. Reads convert the
 * stored value to the requested type with the invariant culture, and fall back when the value is
 * missing or the conversion fails. It also resolves the interface language from the stored setting
 * or the Windows install language, and derives an update channel from the assembly's informational
 * version.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Com.Lego.Flipper.Windows.Configuration.Types;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Com.Lego.Flipper.Windows.Configuration
{
    internal class DefaultSettingsService : ISettingsService
    {
        public class Options
        {
            public bool IsDev { get; set; }
            public String AppId { get; set; }
            public String FallbackLanguage { get; set; }
            public String[] AvailableLanguages { get; set; }
            public String WindowsInstallLanguage { get; set; }
        }
        private readonly ILogger _logger;
        private readonly ISettingsSerializer _settingSerializer;
        private readonly Options _opts;
        private readonly ConcurrentDictionary<string, object> _settingsValues;
        /// <summary>
        /// Observers are only ever added. They are notified in bag enumeration order, which need
        /// not match the order they were added in.
        /// </summary>
        private readonly ConcurrentBag<ISettingsObserver> _observers = new ConcurrentBag<ISettingsObserver>();

        public DefaultSettingsService(ILogger<DefaultSettingsService> logger, IOptions<Options> options, ISettingsSerializer settingSerializer)
        {
            _logger = logger;
            _settingSerializer = settingSerializer;
            _opts = options.Value;
            // Loading happens before the constructor writes the language, so a stored ui.language
            // wins over the install language. That write saves the file on every start.
            _settingsValues = new ConcurrentDictionary<string, object>(_settingSerializer.Load());

            // The current language is a special setting that according to its documentation
            // is updated in the client when a LEGO_LANGUAGE_CHANGED is received
            //
            // But if use system language is selected, the actual language should be one of
            // the supported ones. So this function should also take care of updating this
            // setting to the language that the system is running
            SetUserSetting("ui.language", GetCurrentLanguage());
        }

        private class ChangedSettings
        {
            public Dictionary<string, DataValue> Settings { get; set; }
        }
        private class DataValue
        {
            public object Value { get; set; }
        }
        private void Save()
        {
            // Saves a snapshot copy of the dictionary, then notifies observers.
            _settingSerializer.Save(_settingsValues.ToDictionary(s => s.Key, s => s.Value));
            NotifyObservers();
        }

        private void NotifyObservers()
        {
            foreach (var observer in _observers)
            {
                // A throwing observer is logged and the remaining observers still run.
                try
                {
                    observer.SettingsChanged();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Error notifying observers");
                }
            }
        }

        public void AddObserver(ISettingsObserver observer)
        {
            _observers.Add(observer);
        }

        public T GetUserSetting<T>(string key, T fallback = default(T))
        {
            // A missing key and a stored null both return fallback.
            var val = _settingsValues.GetValueOrDefault(key);
            if (val != null)
            {
                try
                {
                    // Example: a stored "42" read as int gives 42. A stored "abc" read as int
                    // throws FormatException, which is logged, and fallback is returned.
                    return (T)Convert.ChangeType(val, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {

                    _logger.LogWarning(ex, $"Failed to parse user setting {key}={val} as {typeof(T)}");
                }
            }
            return fallback;
        }

        private void SetUserSettingValue(string key, object value)
        {
            _settingsValues[key] = value;
        }

        public void SetUserSetting<T>(string key, T value)
        {
            SetUserSettingValue(key, value);
            Save();
        }

        /// <summary>
        /// All values are applied first, so the whole batch costs one save and one notification.
        /// </summary>
        public void SetUserSettings(Dictionary<String, object> settings)
        {
            foreach (var setting in settings)
            {
                SetUserSettingValue(setting.Key, setting.Value);
            }
            Save();
        }

        public string GetLongVersion()
        {
            var informationalVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            // This fixed string is returned when the attribute is absent, and
            // GetUpdateChannelFromVersion maps it to alpha.
            return informationalVersion?.InformationalVersion ?? "4.0.4";
        }

        private string GetUpdateChannelFromVersion(String version)
        {
            // The substring test is case-sensitive: "2.1.0-beta.2" gives beta, while "2.1.0" and
            // "2.1.0-Beta" give latest.
            if (version.Contains("alpha") || version == "4.0.4")
            {
                return "alpha";
            }
            else if (version.Contains("beta"))
            {
                return "beta";
            }
            return "latest";
        }

        public string GetCurrentUpdateChannel()
        {
            var version = GetLongVersion();
            var channelFromVersion = GetUpdateChannelFromVersion(version);

            // this setting indicates which release channel a user has chosen; it is not consulted for the "latest" channel
            if (channelFromVersion != "latest")
            {
                // A stored channel string is returned as it is, with the derived channel as
                // fallback.
                channelFromVersion = GetUserSetting("electron.updater.channel", channelFromVersion);
            }

            _logger.LogInformation("Updater channel: " + channelFromVersion);
            return channelFromVersion;
        }

        public bool IsAlpha()
        {
            return _opts.IsDev || GetCurrentUpdateChannel() == "alpha";
        }

        private string GetDefaultLanguage()
        {
            var langParts = _opts.WindowsInstallLanguage.Split('-');
            var tryTheseLanguages = new List<string> { _opts.WindowsInstallLanguage }; // e.g. sv-se
            // Example: "sr-latn-rs" tries sr-latn-rs, then sr-latn, then sr-rs. A two-part tag
            // such as "sv-se" tries only itself.
            if (langParts.Length == 3)
            {
                tryTheseLanguages.Add(langParts[0] + "-" + langParts[1]); // e.g. sv-latn
                tryTheseLanguages.Add(langParts[0] + "-" + langParts[2]); // e.g. sv-se
            }
            // Intersect yields results in AvailableLanguages order, so the first listed language
            // that matches any candidate wins, not the most specific candidate. Comparison is
            // case-sensitive, and no match gives FallbackLanguage.
            return _opts.AvailableLanguages.Intersect(tryTheseLanguages).FirstOrDefault() ?? _opts.FallbackLanguage;
        }

        private String GetCurrentLanguage()
        {
            return GetUserSetting("ui.language", GetDefaultLanguage());
        }

        public Dictionary<String, UserSetting> GetCurrentSettings()
        {
            // Each value is wrapped in a UserSetting for serialization to the client.
            return _settingsValues.ToDictionary(s => s.Key, s => new UserSetting { Value = s.Value });
        }

        public String[] GetSupportedLanguages()
        {
            // Returns the options array itself, not a copy.
            return _opts.AvailableLanguages;
        }
    }
}
