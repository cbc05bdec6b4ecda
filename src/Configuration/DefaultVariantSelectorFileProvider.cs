/*
 * Reads the embedded app configuration, either typed or as a raw stream, and the embedded version
 * information. All reads go through the embedded resource provider by fixed resource names.
 */
using Com.Lego.Flipper.Windows.Configuration.Types;
using Com.Lego.Flipper.Windows.Util;
using System.IO;

namespace Com.Lego.Flipper.Windows.Configuration
{
    internal class DefaultVariantSelectorFileProvider : IVariantSelectorFileProvider
    {
        private const string AppConfigPath = "VariantSelector.appconfig.json";
        private const string VersionsPath = "VariantSelector.versions.json";

        private readonly IEmbeddedResourceProvider _embeddedResourceProvider;

        public DefaultVariantSelectorFileProvider(IEmbeddedResourceProvider embeddedResourceProvider)
        {
            _embeddedResourceProvider = embeddedResourceProvider;
        }

        public AppConfiguration LoadAppConfig()
        {
            return _embeddedResourceProvider.GetFromJson<AppConfiguration>(AppConfigPath);
        }

        /// <summary>
        /// Both app-config methods read the same resource. The caller owns the returned stream and
        /// must dispose it, as DefaultConfigurationService does with a using block.
        /// </summary>
        public Stream LoadAppConfigRaw()
        {
            return _embeddedResourceProvider.Get(AppConfigPath);
        }

        public VersionConfiguration LoadVersions()
        {
            return _embeddedResourceProvider.GetFromJson<VersionConfiguration>(VersionsPath);
        }
    }
}
