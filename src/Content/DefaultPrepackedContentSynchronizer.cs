/*
 * Copies every prepacked file, embedded below assets/prepacked with its language folder first
 * (en-us/readme.txt), into the content folder, then records the prepacked version there. A copy of
 * the version already recorded is skipped unless forced; clean empties the content folder first.
 */
using System.IO;
using Com.Lego.Flipper.Windows.Configuration.Types;
using Com.Lego.Flipper.Windows.Content.Providers;
using Microsoft.Extensions.Logging;

namespace Com.Lego.Flipper.Windows.Content
{
    public class DefaultPrepackedContentSynchronizer : IPrepackedContentSynchronizer
    {
        private const string PrepackedFolder = "assets/prepacked";
        private const string VersionFile = ".prepacked-version";

        private readonly ILogger _logger;
        private readonly IPrepackedContentProvider _prepackedProvider;
        private readonly IPathHelper _pathHelper;
        private readonly VersionConfiguration _versions;

        public DefaultPrepackedContentSynchronizer(ILogger<DefaultPrepackedContentSynchronizer> logger, IPrepackedContentProvider prepackedProvider, IPathHelper pathHelper, VersionConfiguration versions)
        {
            _logger = logger;
            _prepackedProvider = prepackedProvider;
            _pathHelper = pathHelper;
            _versions = versions;
        }

        public void CopyPrepackedContent(bool force, bool clean)
        {
            var contentPath = _pathHelper.ContentPath;
            var versionPath = Path.Combine(contentPath, VersionFile);
            if (!force && File.Exists(versionPath) && File.ReadAllText(versionPath) == _versions.Prepacked)
            {
                _logger.LogInformation($"Prepacked content {_versions.Prepacked} is up to date");
                return;
            }

            if (clean)
            {
                foreach (var dir in Directory.GetDirectories(contentPath)) Directory.Delete(dir, true);
                foreach (var file in Directory.GetFiles(contentPath)) File.Delete(file);
            }

            foreach (var file in _prepackedProvider.GetDirectoryContents(PrepackedFolder))
            {
                // The first name segment is the language folder, the rest the file name.
                var split = file.Name.IndexOf('.');
                var target = Path.Combine(contentPath, file.Name.Substring(0, split), file.Name.Substring(split + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (var src = file.CreateReadStream())
                using (var dst = File.Create(target))
                {
                    src.CopyTo(dst);
                }
            }
            File.WriteAllText(versionPath, _versions.Prepacked);
            _logger.LogInformation($"Copied prepacked content {_versions.Prepacked}");
        }
    }
}
