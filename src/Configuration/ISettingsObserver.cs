/*
 * Told by the settings service after the user settings changed.
 */
namespace Com.Lego.Flipper.Windows.Configuration
{
    public interface ISettingsObserver
    {
        void SettingsChanged();
    }
}
