/*
 * Exposes a player window as a plugin page that shows playback status and the current song, with
 * buttons for previous, next, play, pause and stop. When a button posts back, HandlePostBack sends
 * the matching command and then builds a fresh page. WinampInterface finds the player window by
 * its class name and talks to it with window messages. The class name is a static field set from
 * the host's settings when the Settings property is assigned.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Plugin
{
    public class WAPControlPlugin : IPlugin
    {
        /// <summary>
        /// These IDs tie each postback button to its command in HandlePostBack.
        /// </summary>
        private const int ID_PREVTRACK = 0, ID_NEXTTRACK = 1, ID_PLAY = 2, ID_PAUSE = 3, ID_STOP = 4;

        private ISettings _settings = null;

        public WAPControlPlugin()
        {
        }

        public string GetPluginName()
        {
            return "Winamp Control";
        }

        public string GetPluginAuthor()
        {
            return "Sam Porter";
        }

        public string GetPluginDescription()
        {
            return "Controls Winamp (play/pause/prev/next). Shows currently playing song.";
        }

        public ISettings Settings
        {
            get { return _settings; }
            // The assigned value must not be null, because the setter reads the window class name
            // from it straight away.
            set
            {
                _settings = value;
                WinampInterface.WinampClassName = Settings.GetSetting("WinampWindowClass");
            }
        }

        public List<Setting> GetAvailableSettings()
        {
            List<Setting> settings = new List<Setting>();

            settings.Add(new Setting("WinampWindowClass", "Winamp v1.x"));

            return settings;
        }

        public PluginPage HandlePostBack(PluginPage page)
        {
            // The command is sent before the new page is built, so the status and song text are
            // read afterwards.
            if (page.ActivatedControl != null)
            {
                if (page.ActivatedControl.ID == ID_PREVTRACK)
                {
                    WinampInterface.SendWinampCommand(WinampInterface.WA_PREVTRACK);
                }
                else if (page.ActivatedControl.ID == ID_NEXTTRACK)
                {
                    WinampInterface.SendWinampCommand(WinampInterface.WA_NEXTTRACK);
                }
                else if (page.ActivatedControl.ID == ID_PLAY)
                {
                    WinampInterface.SendWinampCommand(WinampInterface.WA_PLAY);
                }
                else if (page.ActivatedControl.ID == ID_PAUSE)
                {
                    WinampInterface.SendWinampCommand(WinampInterface.WA_PAUSE);
                }
                else if (page.ActivatedControl.ID == ID_STOP)
                {
                    WinampInterface.SendWinampCommand(WinampInterface.WA_STOP);
                }
            }

            // A new page is built on every call, including one with no activated control.
            PluginPage newPage = new PluginPage();

            newPage.AddControl(0, ControlType.TEXT, "Status: " + WinampInterface.GetStatus());
            newPage.AddControl(0, ControlType.TEXT, "Song: " + WinampInterface.GetCurrentSong());
            newPage.AddControl(ID_PREVTRACK, ControlType.DO_POSTBACK, "Prev Track");
            newPage.AddControl(ID_NEXTTRACK, ControlType.DO_POSTBACK, "Next Track");
            newPage.AddControl(ID_PLAY, ControlType.DO_POSTBACK, "Play");
            newPage.AddControl(ID_PAUSE, ControlType.DO_POSTBACK, "Pause");
            newPage.AddControl(ID_STOP, ControlType.DO_POSTBACK, "Stop");

            return newPage;
        }
    }

    class WinampInterface
    {
        public static string WinampClassName;

        public static int WA_PREVTRACK = 40044, WA_NEXTTRACK = 40048,
                WA_PLAY = 40045, WA_PAUSE = 40046, WA_STOP = 40047, WA_GETSTATUS = 104;

        /// <summary>
        /// An empty class name falls back to the same default that GetAvailableSettings offers. A
        /// result of 0 means no window was found, and every caller checks for that.
        /// </summary>
        public static int FindWinampWindow()
        {
            if (WinampClassName == "")
            {
                WinampClassName = "Winamp v1.x";
            }

            return Win32.FindWindow(WinampClassName, null);
        }

        public static string GetStatus()
        {
            int hwnd = FindWinampWindow();

            if (hwnd == 0)
            {
                return "Winamp is not currently running!";
            }

            long result = Win32.SendMessage(hwnd, Win32.WM_USER, 0, WA_GETSTATUS);
            string status;

            // A result of 1 maps to Playing and 3 to Paused. Any other value, 0 included, reads as
            // Stopped.
            if (result == 1)
            {
                status = "Playing";
            }
            else if (result == 3)
            {
                status = "Paused";
            }
            else
            {
                status = "Stopped";
            }

            return status;
        }

        public static string GetCurrentSong()
        {
            int hwnd = FindWinampWindow();

            // With no window this returns an empty string, where GetStatus returns a message
            // instead.
            if (hwnd == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder(256);
            // The capacity of 256 limits how much of the window title is read.
            Win32.SendMessageSB(hwnd, Win32.WM_GETTEXT, 256, sb);

            string title = sb.ToString();
            // The suffix is cut off the title. For example, "Artist - Song - Winamp" has its
            // suffix at index 13, which leaves "Artist - Song".
            int index = title.IndexOf(" - Winamp");

            // A title that starts with the suffix is returned whole.
            if (index == 0)
            {
                return title;
            }

            // A title without the suffix is shown as "None".
            if (index == -1)
            {
                return "None";
            }

            title = title.Substring(0, index);

            return title;
        }

        public static void SendWinampCommand(int message)
        {
            int hwnd = FindWinampWindow();

            // With no player window the command is dropped without any error.
            if (hwnd == 0)
            {
                return;
            }

            Win32.SendMessage(hwnd, Win32.WM_COMMAND, message, 0);
        }
    }
}
