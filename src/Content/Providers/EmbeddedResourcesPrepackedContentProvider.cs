/*
 * Serves the resources embedded in the app as files, by slash-separated path (a leading slash is
 * ignored). A folder lists the resources below it by their names relative to it. Embedded
 * resources never change, so nothing is watched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Lego.Flipper.Windows.Util;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;

namespace Com.Lego.Flipper.Windows.Content.Providers
{
    /// <summary>
    /// The class implements both the prepacked and the web content interface, so one instance can
    /// serve the content copy and the web server alike.
    /// </summary>
    public class EmbeddedResourcesPrepackedContentProvider : IPrepackedContentProvider, IWebContentProvider
    {
        private readonly IEmbeddedResourceProvider _resourceProvider;
        /// <summary>
        /// The time is taken once, when the provider is built, and is reported as LastModified for
        /// every file.
        /// </summary>
        private readonly DateTimeOffset _lastModified = DateTimeOffset.UtcNow;

        public EmbeddedResourcesPrepackedContentProvider(IEmbeddedResourceProvider resourceProvider)
        {
            _resourceProvider = resourceProvider;
        }

        public IFileInfo GetFileInfo(string subpath)
        {
            // The leading slash is dropped, so "/assets/x" and "assets/x" find the same resource.
            var path = subpath.TrimStart('/');
            // The stream is opened only to learn whether the resource exists and how long it is,
            // and is disposed before returning; ResourceFileInfo opens a new stream for each read.
            using (var stream = _resourceProvider.Get(path))
            {
                if (stream == null)
                {
                    // NotFoundFileInfo reports Exists as false.
                    return new NotFoundFileInfo(path);
                }
                return new ResourceFileInfo(_resourceProvider, path, Path.GetFileName(path), stream.Length, _lastModified);
            }
        }

        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            // Both ends are trimmed, so "/assets/prepacked/" becomes "assets/prepacked", and each
            // name is joined back as "assets/prepacked/" plus the name.
            var folder = subpath.Trim('/');
            // Each listed name goes through GetFileInfo, so each resource is opened once here to
            // get its length, and a name whose stream comes back null is listed as a not-found
            // entry.
            var files = _resourceProvider.List(folder)
                                         .Select(name => GetFileInfo(folder + "/" + name))
                                         .ToList();
            // A folder with no resources below it is reported as missing, not as an empty listing.
            return files.Any() ? new Listing(files) : (IDirectoryContents)NotFoundDirectoryContents.Singleton;
        }

        public IChangeToken Watch(string filter)
        {
            return NullChangeToken.Singleton;
        }

        private class ResourceFileInfo : IFileInfo
        {
            private readonly IEmbeddedResourceProvider _resourceProvider;
            private readonly string _path;

            public ResourceFileInfo(IEmbeddedResourceProvider resourceProvider, string path, string name, long length, DateTimeOffset lastModified)
            {
                _resourceProvider = resourceProvider;
                _path = path;
                Name = name;
                Length = length;
                LastModified = lastModified;
            }

            public bool Exists => true;
            public long Length { get; }
            public string PhysicalPath => null;
            public string Name { get; }
            public DateTimeOffset LastModified { get; }
            public bool IsDirectory => false;

            /// <summary>
            /// Each call returns a new stream, which the caller must dispose, as the synchronizer
            /// does with its using block.
            /// </summary>
            public Stream CreateReadStream()
            {
                return _resourceProvider.Get(_path);
            }
        }

        /// <summary>
        /// List already supplies the enumeration that IDirectoryContents needs, so only Exists is
        /// added; it can be true because GetDirectoryContents builds a Listing only when it has
        /// files.
        /// </summary>
        private class Listing : List<IFileInfo>, IDirectoryContents
        {
            public Listing(IEnumerable<IFileInfo> files) : base(files)
            {
            }

            bool IDirectoryContents.Exists => true;
        }
    }
}
