/*
 * Loads and saves the user settings as a whole.
 */
using System.Collections.Generic;

namespace Com.Lego.Flipper.Windows.Configuration
{
    public interface ISettingsSerializer
    {
        Dictionary<string, object> Load();
        void Save(Dictionary<string, object> settings);
    }
}
