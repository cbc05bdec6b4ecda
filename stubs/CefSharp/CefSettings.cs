/*
 * Stand-in for the Chromium runtime settings: holds the values the app sets and nothing more.
 */
using System.Collections.Generic;

namespace CefSharp.WinForms
{
    public class CefSettings
    {
        public string CachePath { get; set; }
        public string LogFile { get; set; }
        public bool CommandLineArgsDisabled { get; set; }
        public string BrowserSubprocessPath { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }
}
