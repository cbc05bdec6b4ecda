/*
 * Opens and lists the resources embedded in the app's assembly by slash-separated path.
 */
using System.Collections.Generic;
using System.IO;

namespace Com.Lego.Flipper.Windows.Util
{
    public interface IEmbeddedResourceProvider
    {
        Stream Get(string path);
        IEnumerable<string> List(string folder);
    }
}
