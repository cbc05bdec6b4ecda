/*
 * Reads and changes the user settings, and tells registered observers of every change.
 */
using System;
using System.Collections.Generic;
using Com.Lego.Flipper.Windows.Configuration.Types;

namespace Com.Lego.Flipper.Windows.Configuration
{
    public interface ISettingsService
    {
        /// <summary>
        /// ClientSettingsObserver is one such observer; it passes each change on to the connected
        /// web clients.
        /// </summary>
        void AddObserver(ISettingsObserver observer);
        /// <summary>
        /// The fallback parameter defaults to default(T), so an int read without one has 0 as its
        /// fallback and a string has null.
        /// </summary>
        T GetUserSetting<T>(string key, T fallback = default(T));
        void SetUserSetting<T>(string key, T value);
        void SetUserSettings(Dictionary<String, object> settings);
        string GetLongVersion();
        string GetCurrentUpdateChannel();
        bool IsAlpha();
        Dictionary<String, UserSetting> GetCurrentSettings();
        String[] GetSupportedLanguages();
    }
}
