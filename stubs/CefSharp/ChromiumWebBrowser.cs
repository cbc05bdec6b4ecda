/*
 * Stand-in for the Chromium browser control, which can't be had here. It is a plain WinForms
 * control that renders nothing: Load records the address and reports the load as finished, and
 * ExecuteScriptAsync runs nothing.
 */
using System;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control
    {
        public string Address { get; private set; }

        public event EventHandler FrameLoadEnd;

        public void Load(string url)
        {
            Address = url;
            FrameLoadEnd?.Invoke(this, EventArgs.Empty);
        }

        public void ExecuteScriptAsync(string script)
        {
        }
    }
}
