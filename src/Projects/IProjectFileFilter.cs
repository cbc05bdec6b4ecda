/*
 * Picks the project files out of a list of paths, such as the command line.
 */
using System.Collections.Generic;

namespace Com.Lego.Flipper.Windows.Projects
{
    public interface IProjectFileFilter
    {
        IEnumerable<string> Apply(IEnumerable<string> files);
    }
}
