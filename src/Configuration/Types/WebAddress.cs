/*
 * Holds only a port; the inject builder supplies protocol and localhost.
 */
namespace Com.Lego.Flipper.Windows.Configuration.Types
{
    public class WebAddress
    {
        public int Port { get; set; }
    }
}
