/*
 * Host facts sent to the web client under "host" in the general configuration, filled on every
 * call by DefaultConfigurationService.
 */
namespace Com.Lego.Flipper.Windows.Configuration.Types
{
    public class HostConfiguration
    {
        public string HostVersion { get; set; }
        public string Model { get; set; }
        public string Platform { get; set; }
        public bool HasUSB { get; set; }
        public string CurrentLanguage { get; set; }
        public bool SupportsReleaseChannels { get; set; }
        public string DeviceType { get; set; }
        public string Region { get; set; }
    }
}
