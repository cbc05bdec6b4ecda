/*
 * Typed form of the embedded versions resource, read by
 * DefaultVariantSelectorFileProvider.LoadVersions.
 */
namespace Com.Lego.Flipper.Windows.Configuration.Types
{
    public class VersionConfiguration
    {
        public string Prepacked { get; set; }
        public string WebVersion { get; set; }
        public string Webbase { get; set; }
        public string ContentStackVersion { get; set; }
    }
}
