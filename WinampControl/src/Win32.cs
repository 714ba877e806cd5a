/*
 * Declares user32 functions for finding a window by class or title and sending it messages, along
 * with the message constants used. SendMessageSB binds the same SendMessage entry point with a
 * StringBuilder lParam, so text such as a WM_GETTEXT reply can be received. Window handles are
 * passed as int.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Plugin
{
    class Win32
    {
        public const int WM_GETTEXT = 0x000D;
        public const int WM_COMMAND = 0x0111;
        public const int WM_USER = 0x0400;

        [DllImport("user32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern int SendMessage(int hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessageSB(int hWnd, int msg, int wParam, StringBuilder lParam);
    }
}
