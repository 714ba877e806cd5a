/*
 * Presses the shutdown plug-in's buttons through the server and returns what the stub command
 * wrote to its log.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Needs stubs/bin first on PATH: its Shutdown only writes its arguments to Shutdown.log.
    /// </summary>
    public class ShutdownTests
    {
        static string Press(Server server, string button)
        {
            string log = Path.Combine(server.Folder, "Shutdown.log");
            // Deletes the log first, so a log left by an earlier press cannot end the wait.
            File.Delete(log);
            server.Get(Server.Link(server.Open("Computer Shutdown"), button));
            // Polls up to 100 times, 50 ms apart, for about five seconds. The extra 100 ms gives
            // the stub time to finish writing.
            for (int i = 0; i < 100 && !File.Exists(log); i++)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(100);
            return File.ReadAllText(log);
        }

        [Fact]
        public void ShutdownAndRestartRunTheShutdownCommand()
        {
            using (Server server = new Server())
            {
                Assert.Equal("-s\n", Press(server, "Shutdown computer"));
                Assert.Equal("-r\n", Press(server, "Restart computer"));
            }
        }

        [Fact]
        public void ForceProgramsCloseTrueInAnyCaseAddsForce()
        {
            // The value "tRUE" shows that the setting is compared without regard to case.
            using (Server server = new Server("<PluginSettings><Shutdown.dll><Setting name=\"ForceProgramsClose\" value=\"tRUE\"/></Shutdown.dll></PluginSettings>"))
            {
                Assert.Equal("-s -f\n", Press(server, "Shutdown computer"));
            }
        }
    }
}
