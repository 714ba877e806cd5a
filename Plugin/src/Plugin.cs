/*
 * Defines what a plugin exposes: a name, an author and a description, a list of Setting name–value
 * pairs, an attached ISettings store, and a postback handler that takes a PluginPage and returns
 * one.
 */
using System;
using System.Collections.Generic;

namespace Plugin
{
    public struct Setting
    {
        public String name;
        public String value;

        public Setting(String settingName, String settingValue)
        {
            name = settingName;
            value = settingValue;
        }
    }

    public interface IPlugin
    {

        string GetPluginName();
        string GetPluginAuthor();
        string GetPluginDescription();
        List<Setting> GetAvailableSettings();
        ISettings Settings { get; set; }

        PluginPage HandlePostBack(PluginPage page);
    }

    public interface ISettings
    {
        string GetSetting(String settingName);
        void SetSetting(String settingName, String value);
        /// <summary>
        /// Implementers must hand out a Dictionary enumerator, so each enumerated item is a string
        /// key paired with a Setting.
        /// </summary>
        Dictionary<string, Setting>.Enumerator GetEnumerator();
    }
}
