/*
 * Keeps, in their order, the paths that are existing files with an extension from the app's file
 * associations, whatever its case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Lego.Flipper.Windows.Configuration.Types;

namespace Com.Lego.Flipper.Windows.Projects
{
    public class DefaultProjectFileFilter : IProjectFileFilter
    {
        private readonly AppConfiguration _appCfg;

        public DefaultProjectFileFilter(AppConfiguration appCfg)
        {
            _appCfg = appCfg;
        }

        public IEnumerable<string> Apply(IEnumerable<string> files)
        {
            var extensions = _appCfg.FileAssociations.Select(a => a.Ext);
            return files.Where(f => File.Exists(f) && extensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
                        .ToList();
        }
    }
}
