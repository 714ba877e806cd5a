/*
 * Builds each plug-in's Settings from one XML document loaded up front: saved values when the
 * document has an element named after the plug-in's DLL, otherwise the defaults the plug-in itself
 * reports.
 */
using System.Collections.Generic;
using System.Xml;
using Plugin;
using System.Windows.Forms;

namespace WAPControlNET
{
    class PluginSettingsFactory
    {
        XmlDocument _doc;

        public PluginSettingsFactory(string filename)
        {
            _doc = new XmlDocument();
            // With no resolver, external resources such as a DTD are not fetched while the file
            // loads.
            _doc.XmlResolver = null;
            _doc.Load(filename);
        }

        public Settings CreateSettingsInstance(PluginData plugin)
        {
            Settings settings = new Settings();
            // "//" searches the whole document for the first element with this name, which is how
            // SaveSettings names each plug-in's element.
            XmlNode pluginnode = _doc.SelectSingleNode("//" + plugin.DllName);

            if (pluginnode == null) // the plugin doesn't have a configuration in the xml file yet
            {
                // add some default settings and return them
                List<Plugin.Setting> avail = plugin.Instance.GetAvailableSettings();
                foreach (Plugin.Setting s in avail)
                {
                    settings.SetSetting(s.name, s.value);
                }
                
                return settings;
            }
            else
            {
                // read in settings from the xml file
                XmlNodeList nodeSettings = pluginnode.ChildNodes;
                foreach (XmlNode sn in nodeSettings)
                {
                    // Each child is read as a setting with name and value attributes; a repeated
                    // name keeps its last value because SetSetting overwrites.
                    settings.SetSetting(sn.Attributes["name"].Value, sn.Attributes["value"].Value);
                }
                
                return settings;
            }
        }
    }
}
