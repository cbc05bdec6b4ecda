/*
 * A file provider for the content that ships inside the app.
 */
using Microsoft.Extensions.FileProviders;

namespace Com.Lego.Flipper.Windows.Content.Providers
{
    public interface IPrepackedContentProvider : IFileProvider
    {
    }
}
