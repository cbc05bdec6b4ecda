/*
 * Serializes the startup settings that the embedded web client reads: the localhost addresses of
 * the asset server and of the JSON-RPC WebSocket, plus the default language and app id.
 */
using Com.Lego.Flipper.Windows.Util;

namespace Com.Lego.Flipper.Windows.Configuration.Types
{
    internal class DefaultInjectConfigurationBuilder : IInjectConfigurationBuilder
    {
        private readonly IJsonHelper _jsonHelper;

        public DefaultInjectConfigurationBuilder(IJsonHelper jsonHelper)
        {
            _jsonHelper = jsonHelper;
        }

        public string Build(string appId, string defaultLanguage, int webPort, int wsPort)
        {
            // Example: webPort 8080 and wsPort 8081 give Web as http on localhost:8080 and Ws as
            // ws on localhost:8081. Only the ports vary between calls.
            var cfg = new
            {
                // The address clients should use to fetch assets served by the hybrid client
                Web = new
                {
                    Port = webPort,
                    Protocol = "http",
                    Hostname = "localhost"
                },
                // The address of the web socket carrying the JSONRPC traffic of the web view
                Ws = new
                {
                    Port = wsPort,
                    Protocol = "ws",
                    Hostname = "localhost"
                },
                DefaultLanguage = defaultLanguage,
                AppId = appId
            };
            return _jsonHelper.Serialize(cfg, true, true);
        }
    }
}
