/*
 * Reads the embedded app configuration and version information.
 */
using System.IO;
using Com.Lego.Flipper.Windows.Configuration.Types;

namespace Com.Lego.Flipper.Windows.Configuration
{
    public interface IVariantSelectorFileProvider
    {
        AppConfiguration LoadAppConfig();
        Stream LoadAppConfigRaw();
        VersionConfiguration LoadVersions();
    }
}
