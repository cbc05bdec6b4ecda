/*
 * Sends every connected web client the current user settings, as the notification
 * userSettingsChanged, whenever they change.
 */
using Com.Lego.Flipper.Windows.ClientRpc;
using Com.Lego.Flipper.Windows.Util;

namespace Com.Lego.Flipper.Windows.Configuration
{
    /// <summary>
    /// Nothing here looks at what changed, so each SettingsChanged call sends the whole current
    /// settings dictionary, not just the keys that changed.
    /// </summary>
    public class ClientSettingsObserver : ISettingsObserver
    {
        private readonly IClientRpcApi _clientRpcApi;
        private readonly ISettingsService _settingsService;
        private readonly IJsonHelper _jsonHelper;

        public ClientSettingsObserver(IClientRpcApi clientRpcApi, ISettingsService settingsService, IJsonHelper jsonHelper)
        {
            _clientRpcApi = clientRpcApi;
            _settingsService = settingsService;
            _jsonHelper = jsonHelper;
        }

        public void SettingsChanged()
        {
            // The settings are read when the call runs, so clients get the state after the change,
            // and Notify blocks on each client's send in turn.
            _clientRpcApi.Notify("userSettingsChanged", _jsonHelper.ToJObject(_settingsService.GetCurrentSettings(), true));
        }
    }
}
