/*
 * A file provider that serves the web client.
 */
using Microsoft.Extensions.FileProviders;

namespace Com.Lego.Flipper.Windows.Content.Providers
{
    public interface IWebContentProvider : IFileProvider
    {
    }
}
