/*
 * Finds plug-in assemblies in a folder, creates one plug-in object per assembly, attaches its
 * settings from PluginSettings.xml and keeps the plug-ins in a list. A plug-in's position in that
 * list is its ID: GetPluginIndexPage numbers the links by it, and GetPlugin looks plug-ins up by
 * it. SaveSettings writes the settings of the listed plug-ins back to the same file. LoadPlugins
 * must run before the other methods have anything to return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Plugin;
using System.Windows.Forms;
using System.Xml;

namespace WAPControlNET
{
    public class PluginManager
    {
        /// <summary>
        /// Loaded plug-ins in load order; the index here is the pluginID carried in links and
        /// requests.
        /// </summary>
        List<PluginData> _pluginList;

        public PluginManager()
        {
            _pluginList = new List<PluginData>();
        }

        public void LoadPlugins(string pluginFolder)
        {
            string[] files = null;

            try
            {
                // Only files matching *.dll directly in this folder are taken; subfolders are not
                // searched.
                files = System.IO.Directory.GetFiles(pluginFolder, "*.dll");
            }
            catch(Exception e)
            {
                // A missing or unreadable folder shows an error and returns with the list as it
                // was.
                System.Windows.Forms.MessageBox.Show("Plugins folder not found! - " + e.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            
            // The settings file is read once for all plug-ins; because this call is outside the
            // try blocks, an error while loading it leaves LoadPlugins before any plug-in is
            // loaded.
            PluginSettingsFactory pluginSettings = new PluginSettingsFactory("PluginSettings.xml");
            for (int i = 0; i < files.Length; i++)
            {
                try
                {
                    // LoadFile needs an absolute path, so a relative folder is resolved against
                    // the current directory.
                    Assembly loadedAssembly = System.Reflection.Assembly.LoadFile(Path.GetFullPath(files[i]));
                    Type instanceType;
                    // Each assembly must expose its entry class under exactly this full name;
                    // GetType returns null rather than throwing when the name is absent.
                    instanceType = loadedAssembly.GetType("Plugin.WAPControlPlugin");

                    if (instanceType == null)
                    {
                        MessageBox.Show(files[i] + " is not a valid WAPControl plugin!", "WAPControlServer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        PluginData data;
                        // Its fields are assigned without a constructor call, which C# allows only
                        // for a struct, so PluginData is a value type; the cast throws if the
                        // class does not implement IPlugin, and that is caught below.
                        data.Instance = (IPlugin)(Activator.CreateInstance(instanceType));
                        data.DllName = Path.GetFileName(files[i]);
                        // DllName must be set before this call because the factory finds the
                        // plug-in's saved settings by that name.
                        data.Instance.Settings = pluginSettings.CreateSettingsInstance(data);
                        _pluginList.Add(data);
                    }
                }
                catch (Exception e)
                {
                    // A failure while loading, creating or configuring one file skips only that
                    // file; the loop continues with the next.
                    MessageBox.Show(files[i] + " is not a valid WAPControl plugin!\r\n\r\n" + e.Message, "WAPControlServer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Writes every plug-in's settings in the form PluginSettingsFactory reads at the next start.
        /// </summary>
        public void SaveSettings()
        {
            // The document is built fresh from the loaded plug-ins, so entries for plug-ins not
            // loaded in this run are not written back.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("PluginSettings");
            doc.AppendChild(root);

            foreach (PluginData data in _pluginList)
            {
                // The DLL file name becomes the element name, the same name the factory searches
                // for.
                XmlElement pluginNode = doc.CreateElement(data.DllName);
                root.AppendChild(pluginNode);

                Dictionary<string, Setting>.Enumerator settings = data.Instance.Settings.GetEnumerator();
                while (settings.MoveNext())
                {
                    XmlElement settingNode = doc.CreateElement("Setting");
                    settingNode.SetAttribute("name", settings.Current.Value.name);
                    settingNode.SetAttribute("value", settings.Current.Value.value);
                    pluginNode.AppendChild(settingNode);
                }
            }

            // Saved under the same relative name the factory loads, so both resolve against the
            // current directory.
            doc.Save("PluginSettings.xml");
        }

        public PluginPage GetPluginIndexPage()
        {
            PluginPage page = new PluginPage();

            int controlID = 0;
            foreach (PluginData data in _pluginList)
            {
                // IDs count up from 0 in list order, so they equal the indexes GetPlugin accepts.
                page.AddControl(controlID, ControlType.PLUGIN_LINK, data.Instance.GetPluginName());
                controlID++;
            }

            return page;
        }

        public List<PluginData> GetPluginList()
        {
            // Returns the live list, not a copy.
            return _pluginList;
        }

        public PluginData GetPlugin(int index)
        {
            return _pluginList[index];
        }
    }
}
