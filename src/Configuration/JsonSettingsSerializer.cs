/*
 * Reads and writes user settings as one flat JSON object at Path. Loading prefers that file and
 * falls back to a legacy file whose usersettings entries each wrap a "value". It returns an empty
 * dictionary when neither file exists or reading fails. Saving always writes to Path, so after the
 * first save the legacy file is no longer read.
 */
using System.Collections.Generic;
using System.IO;
using Com.Lego.Flipper.Windows.Util;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;

namespace Com.Lego.Flipper.Windows.Configuration
{
    internal class JsonSettingsSerializer : ISettingsSerializer
    {
        public class Options
        {
            public string Path { get; set; }
            public string LegacyPath { get; set; }
        }

        private readonly ILogger _logger;
        private readonly IJsonHelper _jsonHelper;
        private readonly Options _opts;

        public JsonSettingsSerializer(ILogger<JsonSettingsSerializer> logger, IOptions<Options> options, IJsonHelper jsonHelper)
        {
            _logger = logger;
            _jsonHelper = jsonHelper;
            _opts = options.Value;
        }

        private Dictionary<string, object> DoLoad()
        {
            try
            {
                if (File.Exists(_opts.Path))
                {
                    var data = File.ReadAllText(_opts.Path);
                    var dictionary = _jsonHelper.Deserialize<Dictionary<string, object>>(data);
                    return dictionary;
                }
                // The legacy file is read only when the current one is absent.
                if (File.Exists(_opts.LegacyPath))
                {
                    return ReadLegacySettings();
                }
            }
            catch (System.Exception ex)
            {
                // Errors from either format end here and yield null.
                _logger.LogWarning(ex, $"Failed to load {_opts.Path}");
            }
            return null;
        }

        public Dictionary<string, object> Load()
        {
            // Callers never get null: a missing file or a failed read gives an empty dictionary.
            return DoLoad() ?? new Dictionary<string, object>();
        }

        public void Save(Dictionary<string, object> settings)
        {
            try
            {
                var data = _jsonHelper.Serialize(settings, true, true);
                File.WriteAllText(_opts.Path, data);
            }
            catch (System.Exception ex)
            {
                _logger.LogWarning(ex, $"Failed to write {_opts.Path}");
            }
        }

        private Dictionary<string, object> ReadLegacySettings()
        {
            var dict = new Dictionary<string, object>();
            
            var legacySettingJson = File.ReadAllText(_opts.LegacyPath);
            var jobj = JObject.Parse(legacySettingJson);
            // The legacy shape {"usersettings": {"k": {"value": 1}}} becomes k → 1. Without a
            // usersettings object the loop throws, and DoLoad logs this and turns it into an empty
            // result.
            var settings = jobj.SelectToken("$.usersettings") as JObject;

            foreach (var prop in settings.Properties())
            {
                dict.Add(prop.Name, (prop.Value as JObject).Value<object>("value"));
            }
            return dict;
        }
    }
}
