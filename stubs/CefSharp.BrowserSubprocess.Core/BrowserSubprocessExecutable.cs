/*
 * Stand-in for the Chromium helper process, which can't be had here. No browser engine runs, so
 * the helper has no work and exits at once with code 0.
 */
using System.Collections.Generic;

namespace CefSharp.BrowserSubprocess
{
    public class BrowserSubprocessExecutable
    {
        public int Main(IEnumerable<string> args)
        {
            return 0;
        }
    }
}
