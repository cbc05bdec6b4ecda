/*
 * Maps a slash-separated path to a manifest resource name in the assembly that contains this
 * class, replacing every slash with a dot.
 * List turns that mapping around for the resources below a folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            string assemblyPath = ResourceName(path);
            // Returns null rather than throwing when no resource has that name, so callers must
            // handle a missing resource themselves.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyPath);
        }

        private static string ResourceName(string path)
        {
            return "Com.Lego.Flipper.Windows." + path.Replace("/", ".");
        }

        /// <summary>
        /// Names of the resources below folder, relative to it. Resource names keep no folder
        /// boundaries, so "assets/prepacked" lists en-us/readme.txt as "en-us.readme.txt".
        /// </summary>
        public IEnumerable<string> List(string folder)
        {
            string prefix = ResourceName(folder.Trim('/') + "/");
            return Assembly.GetExecutingAssembly().GetManifestResourceNames()
                           .Where(n => n.StartsWith(prefix))
                           .Select(n => n.Substring(prefix.Length))
                           .ToList();
        }

    }
}
