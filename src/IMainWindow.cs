/*
 * The app's main window as the host's services know it. No caller uses a member through it.
 */
namespace Com.Lego.Flipper.Windows
{
    public interface IMainWindow
    {
    }
}
