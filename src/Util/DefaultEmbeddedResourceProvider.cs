/*
 * Maps a slash-separated path to a manifest resource name in the assembly that contains this
 * class, replacing every slash with a dot.
 */
using System;
using System.IO;
using System.Reflection;

namespace Com.Lego.Flipper.Windows.Util
{
    public class DefaultEmbeddedResourceProvider : IEmbeddedResourceProvider
    {
        public Stream Get(string path)
        {
            // The main assembly default namespace must be set to
            //   Com.Lego.Flipper.Windows
            // Example: This can get us from
            //   Config/Flipper/EV3/Flipper.json
            // to
            //   Com.Lego.Flipper.Windows.Config.Flipper.EV3.Flipper.json
            // which is what specified in the build section.
            string assemblyPath =  "Com.Lego.Flipper.Windows." +  path.Replace("/", ".");
            // Returns null rather than throwing when no resource has that name, so callers must
            // handle a missing resource themselves.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyPath);
        }

    }
}
