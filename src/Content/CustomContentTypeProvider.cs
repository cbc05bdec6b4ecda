/*
 * Content types for the web server: the ones .NET knows by extension, and
 * application/octet-stream for any other file, so that no file is refused for its extension.
 */
using Microsoft.AspNetCore.StaticFiles;

namespace Com.Lego.Flipper.Windows.Content
{
    public class CustomContentTypeProvider : IContentTypeProvider
    {
        private readonly FileExtensionContentTypeProvider _knownTypes = new FileExtensionContentTypeProvider();

        public bool TryGetContentType(string subpath, out string contentType)
        {
            if (!_knownTypes.TryGetContentType(subpath, out contentType))
            {
                contentType = "application/octet-stream";
            }
            return true;
        }
    }
}
