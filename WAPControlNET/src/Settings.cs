/*
 * Holds one plug-in's settings in a dictionary keyed by setting name; plug-ins read and write it
 * through ISettings, and saving walks it through GetEnumerator.
 */
using System.Collections.Generic;
using Plugin;

namespace WAPControlNET
{
    class Settings : ISettings
    {
        Dictionary<string,Plugin.Setting> _settings;

        public Settings()
        {
            _settings = new Dictionary<string,Setting>();
        }

        public string GetSetting(string settingName)
        {
            if (_settings.ContainsKey(settingName))
            {
                return _settings[settingName].value;
            }
            else
            {
                // An unknown name reads as an empty string rather than raising an error.
                return "";
            }
        }

        public void SetSetting(string settingName, string value)
        {
            if (_settings.ContainsKey(settingName))
            {
                // The entry is read, changed and stored back, so the change reaches the dictionary
                // even if Setting is a value type whose read returns a copy.
                Plugin.Setting s = _settings[settingName];
                s.value = value;
                _settings[settingName] = s;
            }
            else
            {
                Plugin.Setting s = new Plugin.Setting(settingName, value);
                _settings.Add(settingName, s);
            }
        }

        /// <summary>
        /// Returns the dictionary's own enumerator, so the settings must not change while a caller
        /// walks them.
        /// </summary>
        public Dictionary<string, Plugin.Setting>.Enumerator GetEnumerator()
        {
            return _settings.GetEnumerator();
        }
    }
}
