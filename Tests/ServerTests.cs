/*
 * Checks the host as a whole: the index page, a plug-in round trip, a plug-in error, abrupt and
 * oversized requests, shutdown on window close, and the saving of settings. Each test starts its
 * own Server, except the settings test, which drives PluginManager directly.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Plugin;
using WAPControlNET;
using Xunit;

namespace Tests
{
    public class ServerTests
    {
        [Fact]
        public void IndexPageLinksEachLoadedPlugin()
        {
            using (Server server = new Server())
            {
                string index = server.Get("/");

                foreach (string name in new[] { "Computer Shutdown", "Winamp Control", "Email Client", "Text Reader" })
                {
                    // \d matches a single digit, so this pattern holds only while plug-in IDs stay
                    // below ten.
                    Assert.Matches("<a href=\"\\?pluginID=\\d\">" + name + "</a>", index);
                }
            }
        }

        [Fact]
        public void PluginPageIsAnsweredByThePluginWithItsMenuLink()
        {
            using (Server server = new Server())
            {
                string path = Server.Link(server.Get("/"), "Computer Shutdown");

                string page = server.Get(path);

                Assert.Contains("Are you sure you wish to do this?", page);
                // The Menu link points at the plug-in's entry path, which here is the same path
                // that was requested.
                Assert.Contains("<a href=\"" + path + "\">Menu</a>", page);
            }
        }

        [Fact]
        public void PluginErrorIsAnsweredAndTheServerGoesOn()
        {
            using (Server server = new Server())
            {
                // Next Page without the hidden page number and file name makes the plug-in throw.
                string page = server.Get(Server.Link(server.Get("/"), "Text Reader") + "&ctrlID=0");

                // The exception's message reaches the phone through frmMain's catch, prefixed
                // "Error: ".
                Assert.Contains("Error: Object reference not set", page);
                Assert.Contains("Text Reader", server.Get("/"));
            }
        }

        [Fact]
        public void ClientsThatHangUpAndARequestThatFillsTheBufferAreServedAndTheServerGoesOn()
        {
            using (Server server = new Server())
            {
                byte[] request = Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\n\r\n");
                // Twenty clients each send a request and close with a zero linger time, which
                // resets the connection instead of closing it normally. The server must survive
                // every one of them.
                for (int i = 0; i < 20; i++)
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", server.Port))
                    {
                        client.LingerState = new LingerOption(true, 0);
                        client.GetStream().Write(request, 0, request.Length);
                    }
                }

                string header = "GET / HTTP/1.1\r\nUser-Agent: ";
                // The header is 28 characters, the filler is 4096 - 28 - 4 = 4064, and the closing
                // CRLFCRLF is 4, so the request is exactly 4096 bytes.
                request = Encoding.ASCII.GetBytes(header + new string('a', 4096 - header.Length - 4) + "\r\n\r\n");
                using (TcpClient client = new TcpClient("127.0.0.1", server.Port))
                {
                    client.GetStream().Write(request, 0, request.Length);
                    // ReadToEnd returns only when the stream ends, so the server has to close the
                    // connection after it replies.
                    Assert.Contains("Text Reader", new StreamReader(client.GetStream()).ReadToEnd());
                }
            }
        }

        [Fact]
        public void ClosingTheWindowStopsTheServer()
        {
            // No using block here, because the port is still read after Dispose. Dispose closes
            // the window, and the window stops the server.
            Server server = new Server();
            server.Dispose();

            // A refused connection raises SocketException.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", server.Port));
        }

        [Fact]
        public void SavedSettingsAreReadByTheNextLoad()
        {
            // Sets the current directory to a new folder with an empty settings file, as Server
            // does, because the manager works from there.
            Directory.SetCurrentDirectory(Server.NewFolder());
            File.WriteAllText("PluginSettings.xml", "<PluginSettings />");
            string plugins = Path.Combine(Server.BuildFolder, "Plugins");
            PluginManager manager = new PluginManager();
            manager.LoadPlugins(plugins);
            manager.GetPluginList().Single(p => p.DllName == "TextReader.dll").Instance.Settings.SetSetting("PageSize", "7");

            manager.SaveSettings();
            PluginManager next = new PluginManager();
            next.LoadPlugins(plugins);

            ISettings settings = next.GetPluginList().Single(p => p.DllName == "TextReader.dll").Instance.Settings;
            Assert.Equal("7", settings.GetSetting("PageSize"));
            // TextFileDirectory was never set, so it reads back as the plug-in's default, c:\.
            Assert.Equal(@"c:\", settings.GetSetting("TextFileDirectory"));
        }
    }
}
