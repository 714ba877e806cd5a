/*
 * Unit-tests WMLServer's request parsing and WML rendering directly, without sockets or plug-ins.
 */
using Plugin;
using WAPControlNET;
using Xunit;

namespace Tests
{
    public class WMLServerTests
    {
        [Fact]
        public void ProcessRequestReadsPluginControlAndPostedValues()
        {
            WMLServer server = new WMLServer();

            // pluginID and ctrlID pick the plug-in and the activated control. Any other numeric
            // key becomes a control with a URL-decoded value, so %40 turns into @.
            PluginPage page = server.ProcessRequest("GET /?pluginID=1&ctrlID=7&4=a%40b HTTP/1.1\r\n\r\n");

            Assert.Equal(1, page.PluginID);
            Assert.Equal(7, page.ActivatedControl.ID);
            Assert.Equal("a@b", page.GetControl(4).Data);
            Assert.Equal("/?pluginID=1&ctrlID=7&4=a%40b", page.RequestString);
            // A request without pluginID gives null, which frmMain answers with the index page.
            Assert.Null(server.ProcessRequest("GET / HTTP/1.1\r\n\r\n"));
        }

        [Fact]
        public void CreateWMLFromPageRendersEachControlType()
        {
            PluginPage page = new PluginPage();
            page.PluginID = 1;
            page.RequestString = "/?pluginID=1&ctrlID=3";
            page.RefreshInterval = 2f;
            page.AddControl(0, ControlType.TEXT, "a<b");
            page.AddControl(3, ControlType.LINK, "Inbox");
            page.AddControl(4, ControlType.INPUTBOX, "x");
            page.AddControl(10, ControlType.HIDDEN, "7");
            page.AddControl(9, ControlType.DO_POSTBACK, "Reply");
            page.AddControl(2, ControlType.PLUGIN_LINK, "Text Reader");

            string wml = new WMLServer().CreateWMLFromPage(page);

            // The timer value is RefreshInterval times 10 (2 s gives 20, in WML's tenths of a
            // second), and & in the URL is escaped as &amp;.
            Assert.Contains("<card ontimer=\"/?pluginID=1&amp;ctrlID=3\"><timer value=\"20\"/>", wml);
            Assert.Contains("<a href=\"/?pluginID=1\">Menu</a>", wml);
            Assert.Contains("a&lt;b<br/>", wml);
            Assert.Contains("<a href=\"?pluginID=1&amp;ctrlID=3\">Inbox</a>", wml);
            Assert.Contains("<input name=\"c4\" size=\"20\" value=\"x\"/>", wml);
            // A DO_POSTBACK link carries its own ctrlID and the pluginID, then each INPUTBOX as a
            // $(cN) variable and each HIDDEN value as it is, all in square brackets.
            Assert.Contains("<a href=\"?ctrlID=9&amp;pluginID=1&amp;4=$(c4)&amp;10=7\">[Reply]</a>", wml);
            // For a PLUGIN_LINK, the control's ID becomes the pluginID of the link.
            Assert.Contains("<a href=\"?pluginID=2\">Text Reader</a>", wml);
        }
    }
}
