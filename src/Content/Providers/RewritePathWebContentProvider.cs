/*
 * Hands every request to an inner web content provider with its path rewritten.
 */
using System;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;

namespace Com.Lego.Flipper.Windows.Content.Providers
{
    public class RewritePathWebContentProvider : IWebContentProvider
    {
        private readonly IWebContentProvider _inner;
        /// <summary>
        /// The same function rewrites file paths, listing paths and watch filters, and its result
        /// goes to the inner provider unchecked.
        /// </summary>
        private readonly Func<string, string> _rewrite;

        public RewritePathWebContentProvider(IWebContentProvider inner, Func<string, string> rewrite)
        {
            _inner = inner;
            _rewrite = rewrite;
        }

        public IFileInfo GetFileInfo(string subpath)
        {
            return _inner.GetFileInfo(_rewrite(subpath));
        }

        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            return _inner.GetDirectoryContents(_rewrite(subpath));
        }

        public IChangeToken Watch(string filter)
        {
            // Filters are rewritten too, so change tokens follow the same rewritten paths as the
            // files they watch.
            return _inner.Watch(_rewrite(filter));
        }
    }
}
