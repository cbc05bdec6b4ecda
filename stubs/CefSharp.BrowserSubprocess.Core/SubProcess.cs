/*
 * Stand-in for the Chromium helper-process library, which can't be had here. There is no display
 * to configure, so high-DPI support needs nothing.
 */
namespace CefSharp.BrowserSubprocess
{
    public static class SubProcess
    {
        public static void EnableHighDPISupport()
        {
        }
    }
}
