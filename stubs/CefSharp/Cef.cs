/*
 * Stand-in for the Chromium embedding runtime, which can't be had here. Initialize accepts the
 * settings and starts nothing: no browser engine runs behind this stand-in.
 */
namespace CefSharp
{
    public static class Cef
    {
        public static bool Initialize(CefSharp.WinForms.CefSettings settings)
        {
            return true;
        }
    }
}
