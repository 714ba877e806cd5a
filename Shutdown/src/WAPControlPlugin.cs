/*
 * Offers a page with shutdown and restart buttons and, when one is clicked, launches the Windows
 * Shutdown command with matching switches. HandlePostBack handles both the first display and each
 * click, and returns the same page every time. The host must assign Settings before a click is
 * handled, since the force flag is read from it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace Plugin
{
    public class WAPControlPlugin : IPlugin
    {
        private const int ID_SHUTDOWN = 1;
        private const int ID_RESTART = 2;
        private const int ID_CANCEL = 3;
        private ISettings _settings;

        #region IPlugin Members
        public WAPControlPlugin() { }
        public string GetPluginName()
        {
            return "Computer Shutdown";
        }
        public string GetPluginAuthor()
        {
            return "Sam Doe";
        }
        public string GetPluginDescription()
        {
            return "Shutdown or Restart your computer. Only works on Windows 2000 and later.";
        }
        public ISettings Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }
        /// <summary>
        /// Declares the ForceProgramsClose setting with a default of "False", which HandlePostBack
        /// reads.
        /// </summary>
        public List<Setting> GetAvailableSettings()
        {
            List<Setting> v = new List<Setting>();
            v.Add(new Setting("ForceProgramsClose", "False"));
            return v;
        }
        public PluginPage HandlePostBack(PluginPage page)
        {
            if (page.ActivatedControl != null)
            {
                string args = "";
                if (page.ActivatedControl.ID == ID_SHUTDOWN)
                    args = "-s";
                else if (page.ActivatedControl.ID == ID_RESTART)
                    args = "-r";
                // The comparison ignores case, so a stored "true" with the Restart button gives
                // args "-r -f".
                if (Settings.GetSetting("ForceProgramsClose").ToUpper() == "TRUE")
                    args += " -f";
                System.Diagnostics.Process.Start("Shutdown", args);
            }
			
            // The page is rebuilt on every call; its text lines use ID 0, which matches neither
            // button.
            PluginPage page2 = new PluginPage();
            page2.AddControl(0, ControlType.TEXT, "This will only work on Windows 2000 or later!");
            page2.AddControl(0, ControlType.TEXT, "Are you sure you wish to do this?");
            page2.AddControl(ID_SHUTDOWN, ControlType.DO_POSTBACK, "Shutdown computer");
            page2.AddControl(ID_RESTART, ControlType.DO_POSTBACK, "Restart computer");
            return page2;
        }
        #endregion
    }
}
