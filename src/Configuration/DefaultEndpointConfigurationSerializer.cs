/*
 * Keeps one cached endpoint JSON file per language under BasePath. Both reading and writing
 * swallow every error, so an absent or unreadable cache reads as null and a failed write is
 * silent.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;

namespace Com.Lego.Flipper.Windows.Configuration
{
    internal class DefaultEndpointConfigurationSerializer : IEndpointConfigurationSerializer
    {
        public class Options
        {
            public string BasePath { get; set; }
        }

        private readonly Options _opts;

        public DefaultEndpointConfigurationSerializer(IOptions<Options> opts)
        {
            _opts = opts.Value;
        }

        private string GetPath(string lang)
        {
            // Example: BasePath "cache" and language "en-us" give cache/endpoint.en-us.json,
            // joined with the platform separator.
            return Path.Join(_opts.BasePath, $"endpoint.{lang}.json");
        }

        public async Task<string> Load(string lang)
        {
            try
            {
                var path = GetPath(lang);
                if (File.Exists(path))
                {
                    return await File.ReadAllTextAsync(path);
                }
            }
            catch
            {
                //ignore
            }
            return null;
        }

        public async Task Save(string lang, string json)
        {
            try
            {
                // Creating the folder first lets the very first save succeed. The call does
                // nothing if the folder already exists.
                Directory.CreateDirectory(_opts.BasePath);
                await File.WriteAllTextAsync(GetPath(lang), json);                
            }
            catch
            {
                //ignore
            }
        }
    }
}
