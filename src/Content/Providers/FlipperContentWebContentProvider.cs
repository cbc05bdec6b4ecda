/*
 * Serves language-dependent content: a file /<lang>/<rest> that the inner provider lacks is served
 * from /<DefaultLanguage>/<rest> instead. Every other request passes through unchanged.
 */
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace Com.Lego.Flipper.Windows.Content.Providers
{
    public class FlipperContentWebContentProvider : IWebContentProvider
    {
        /// <summary>
        /// DefaultLanguage is compared exactly with the first path segment and names the folder
        /// used as the fallback.
        /// </summary>
        public class Options
        {
            public string DefaultLanguage { get; set; }
        }

        private readonly Options _opts;
        private readonly IFileProvider _inner;

        public FlipperContentWebContentProvider(IOptions<Options> opts, IFileProvider inner)
        {
            _opts = opts.Value;
            _inner = inner;
        }

        public IFileInfo GetFileInfo(string subpath)
        {
            var file = _inner.GetFileInfo(subpath);
            // "/de-de/readme.txt" splits into "", "de-de" and "readme.txt".
            var parts = subpath.Split('/', 3);
            // With DefaultLanguage "en-us", a missing "/de-de/readme.txt" is looked up as
            // "/en-us/readme.txt". A missing file in the default language, or a path such as
            // "readme.txt" with fewer than three parts, gets the inner result unchanged.
            if (!file.Exists && parts.Length == 3 && parts[0] == "" && parts[1] != _opts.DefaultLanguage)
            {
                // The fallback result is returned as it is, so if the default-language file is
                // missing too, the caller gets that not-found info.
                return _inner.GetFileInfo($"/{_opts.DefaultLanguage}/{parts[2]}");
            }
            return file;
        }

        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            // Directory listings get no language fallback.
            return _inner.GetDirectoryContents(subpath);
        }

        public IChangeToken Watch(string filter)
        {
            return _inner.Watch(filter);
        }
    }
}
