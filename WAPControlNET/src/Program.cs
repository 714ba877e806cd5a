/*
 * Runs the main window on an STA thread, which Windows Forms requires; the window starts the
 * server itself.
 */
using System;
using System.Windows.Forms;

namespace WAPControlNET
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
