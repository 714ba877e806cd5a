using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using WAPControlNET;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The program's main window, and with it the WAP server, started on a free port in a folder
    /// of its own that holds the given PluginSettings.xml, with the plug-ins of the build folder.
    /// </summary>
    class Server : IDisposable
    {
        public static readonly string BuildFolder =
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../build"));
        public readonly string Folder;
        public readonly int Port;
        readonly frmMain _form;

        public Server(string pluginSettings = "<PluginSettings />")
        {
            Folder = NewFolder();
            File.WriteAllText(Path.Combine(Folder, "PluginSettings.xml"), pluginSettings);
            Environment.CurrentDirectory = Folder;

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            AppSettings.Default.PortNumber = Port;
            AppSettings.Default.PluginsFolder = Path.Combine(BuildFolder, "Plugins");
            _form = new frmMain();
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public string Get(string path)
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadString("http://127.0.0.1:" + Port + path);
            }
        }

        /// <summary>
        /// The request that a phone sends for the link with the given text, as the page renders it.
        /// </summary>
        public static string Link(string page, string text)
        {
            Match link = Regex.Match(page, "<a href=\"/?(\\?[^\"]*)\">\\[?" + Regex.Escape(text) + "\\]?</a>");
            Assert.True(link.Success, "no link " + text + " in " + page);
            return "/" + WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        public string Open(string plugin)
        {
            return Get(Link(Get("/"), plugin));
        }

        public void Dispose()
        {
            _form.Show();
            _form.Close();
        }
    }
}
