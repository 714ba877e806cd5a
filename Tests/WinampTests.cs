/*
 * Drives the player control plug-in through the server. A stub native library stands in for the
 * player and reads its playlist from the file named by an environment variable.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Needs stubs/ on LD_LIBRARY_PATH: its libuser32.so stands in for the player.
    /// </summary>
    public class WinampTests
    {
        static Server Start(string windowClass)
        {
            // Each Start writes a new two-song playlist. The environment variable is process-wide,
            // so it is set before the Server is created.
            string playlist = Path.Combine(Server.NewFolder(), "playlist.txt");
            File.WriteAllText(playlist, "First Song\nSecond Song\n");
            Environment.SetEnvironmentVariable("WINAMP_PLAYLIST", playlist);
            // The second test passes a window class that no window has, to get the not-running
            // message.
            return new Server("<PluginSettings><WinampControl.dll><Setting name=\"WinampWindowClass\" value=\"" +
                windowClass + "\"/></WinampControl.dll></PluginSettings>");
        }

        [Fact]
        public void PageShowsStatusAndSongAndSendsCommands()
        {
            using (Server server = Start("Winamp v1.x"))
            {
                string page = server.Open("Winamp Control");
                // The player starts stopped, on the first song of the playlist.
                Assert.Contains("Status: Stopped<br/>Song: 1. First Song<br/>", page);

                page = server.Get(Server.Link(page, "Play"));
                Assert.Contains("Status: Playing<br/>", page);

                page = server.Get(Server.Link(page, "Next Track"));
                Assert.Contains("Song: 2. Second Song<br/>", page);

                // Prev Track goes back from song 2 to song 1.
                page = server.Get(Server.Link(page, "Prev Track"));
                Assert.Contains("Song: 1. First Song<br/>", page);

                page = server.Get(Server.Link(page, "Pause"));
                Assert.Contains("Status: Paused<br/>", page);

                page = server.Get(Server.Link(page, "Stop"));
                Assert.Contains("Status: Stopped<br/>", page);
            }
        }

        [Fact]
        public void PlayerWindowNotFoundSaysWinampIsNotRunning()
        {
            using (Server server = Start("No Such Window"))
            {
                Assert.Contains("Winamp is not currently running!", server.Open("Winamp Control"));
            }
        }
    }
}
