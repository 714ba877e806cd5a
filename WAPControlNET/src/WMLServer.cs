/*
 * Translates between HTTP and plug-in pages. ProcessRequest parses a GET query into a PluginPage
 * carrying the plug-in ID, the control the user activated and the posted values; CreateWMLFromPage
 * renders a page's controls into one WML card whose links carry those same query keys back, so the
 * two form a round trip. ServeResponse wraps the WML in an HTTP/1.0 reply and then closes the
 * connection. The listening port comes from AppSettings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Plugin;
using System.Web;
using System.Net.Sockets;

namespace WAPControlNET
{
    class WMLServer
    {
        TCPServer _tcpServer;

        public WMLServer()
        {
            _tcpServer = new TCPServer();
        }

        public bool StartServer()
        {
            if (_tcpServer.OpenListeningSocket(AppSettings.Default.PortNumber) == false)
            {
                return false;
            }
            return true;
        }

        public RequestData ListenForRequest()
        {
            return _tcpServer.ListenForData();
        }

        public void StopServer()
        {
            _tcpServer.StopServer();
        }

        /// <summary>
        /// Yields a page only for a GET with a query; an empty request, the root path, a POST and
        /// any other method give null.
        /// </summary>
        public PluginPage ProcessRequest(string request)
        {
            if (request == null || request == "")
            {
                return null;
            }
            else if (request.Substring(0, 3) == "GET")
            {
                int start = 4;
                // end is the index of the space before "HTTP/": for "GET /?pluginID=2&ctrlID=5
                // HTTP/1.0", start 4 gives req "/?pluginID=2&ctrlID=5".
                int end = request.IndexOf("HTTP/", start) - 1;

                string req = request.Substring(start, end - start);

                if (req == "/")
                {
                    return null;
                }
                else
                {
                    // Substring(2) drops the first two characters, the "/?" in front of the query.
                    var pairs = ControlValuePair.LoadFromQueryString(req.Substring(2));

                    var page = new PluginPage();
                    page.RequestString = req;

                    foreach (ControlValuePair pair in pairs)
                    {
                        if (pair.Control == "pluginID")
                        {
                            page.PluginID = int.Parse(pair.Value);
                        }
                        else if (pair.Control == "ctrlID")
                        {
                            // ctrlID names the link or postback the user followed; it becomes the
                            // activated control and is also added as a control with empty data.
                            PluginPageControl ctrl = new PluginPageControl(int.Parse(pair.Value), ControlType.POSTED_DATA, "");
                            page.ActivatedControl = ctrl;
                            page.AddControl(ctrl);
                        }
                        else
                        {
                            // Any other key is a numeric control ID with an input or hidden value,
                            // URL-decoded here since the pairs keep values raw: "3=a%20b" adds
                            // control 3 with data "a b".
                            page.AddControl(int.Parse(pair.Control), ControlType.POSTED_DATA, HttpUtility.UrlDecode(pair.Value));
                        }
                    }

                    return page;
                }
            }
            else if (request.Substring(0, 4) == "POST")
            {
                return null;
            }
            else
            {
                return null;
            }
        }

        public string CreateWMLFromPage(PluginPage page)
        {
            StringBuilder ss = new StringBuilder();
            // args starts with the plug-in ID and grows, in control order, with each input box and
            // hidden value, so a postback link carries only those placed before it; "&amp;" is the
            // ampersand escaped for an XML attribute.
            string args = "&amp;pluginID=" + page.PluginID;

            ss.Append("<?xml version=\"1.0\"?><!DOCTYPE wml PUBLIC \"-//WAPFORUM//DTD WML 1.1//EN\" ");
            ss.Append("\"http://www.wapforum.org/DTD/wml_1.1.xml\">");
            ss.Append("<wml>\n");

            ss.Append("<head><meta forua=\"true\" http-equiv=\"Cache-Control\" content=\"max-age=0\"/></head>");
            // A positive interval adds a timer that reloads the same request; WML timer values are
            // in tenths of a second, so an interval of 5 gives a timer of 50.
            if (page.RefreshInterval <= 0)
            {
                ss.Append("<card>");
            }
            else
            {
                ss.Append("<card ontimer=\"" + HttpUtility.HtmlEncode(page.RequestString) + "\">" + 
                          "<timer value=\"" + (page.RefreshInterval * 10) + "\"/>");
            }

            ss.Append("<p>");

            ss.Append("<a href=\"/?pluginID=" + page.PluginID.ToString() + "\">Menu</a>&nbsp;|&nbsp;" +
                        "<a href=\"/\">System</a><br/><br/>");

            List<PluginPageControl> controls = page.GetControls();
    
            for (int i = 0; i < controls.Count; i++)
            {
                // Carriage returns are removed and newlines become <br/>, so "a\r\nb" becomes
                // "a<br/>b".
                string s = controls[i].Data;
                s = s.Replace("\r", "");
                s = s.Replace("\n", "<br/>");

                switch (controls[i].GetControlType())
                {
                    case ControlType.LINK:
                        ss.Append("<a href=\"?pluginID=" + page.PluginID + "&amp;ctrlID=" + controls[i].ID + "\">" + HttpUtility.HtmlEncode(s) + "</a><br/>");
                        break;

                    case ControlType.INPUTBOX:
                        ss.Append("<input name=\"c" + controls[i].ID + "\" size=\"20\" value=\"" + HttpUtility.HtmlEncode(s) + "\"/>");
                        // args always holds the pluginID part by now, so the separator is added;
                        // input 3 appends "3=$(c3)", a WML variable the browser fills with the
                        // field's current text.
                        if (args != "") args += "&amp;";
                        args += controls[i].ID + "=$(c" + controls[i].ID + ")";
                        break;

                    case ControlType.DO_POSTBACK:
                        // With plug-in 2 and input 3 before it, postback 5 links to
                        // "?ctrlID=5&amp;pluginID=2&amp;3=$(c3)".
                        ss.Append("<a href=\"?ctrlID=" + controls[i].ID + args + "\">[" + HttpUtility.HtmlEncode(s) + "]</a><br/>");
                        break;

                    case ControlType.HIDDEN:
                        if (args != "") args += "&amp;";
                        // The raw Data is URL-encoded so it survives the round trip and is decoded
                        // again in ProcessRequest.
                        args += controls[i].ID + "=" + HttpUtility.UrlEncode(controls[i].Data);
                        break;

                    case ControlType.TEXT:
                        // Breaks are swapped for a placeholder so HtmlEncode escapes the text but
                        // not the <br/> tags; text already containing "[br/]" also becomes a
                        // break.
                        s = s.Replace("<br/>", "[br/]");
                        s = HttpUtility.HtmlEncode(s);
                        s = s.Replace("[br/]", "<br/>");
                        ss.Append(s + "<br/>");
                        break;

                    case ControlType.PLUGIN_LINK:
                        // Here the control ID is the plug-in index assigned by GetPluginIndexPage.
                        ss.Append("<a href=\"?pluginID=" + controls[i].ID + "\">" + HttpUtility.HtmlEncode(s) + "</a><br/>");
                        break;
                }
            }

            ss.Append("</p></card></wml>");

            return ss.ToString();
        }

        public void ServeResponse(PluginPage page)
        {
            string wml = CreateWMLFromPage(page);

            string response = "HTTP/1.0 200 OK\r\n";
            response += "Content-Type: text/vnd.wap.wml\r\n";
            // The string length equals the byte count because the reply is sent as ASCII, one byte
            // per character.
            response += "Content-Length: " + wml.Length;
            response += "\r\n\r\n";
            response += wml;


            // A client that disconnected makes the send fail; the connection is closed after it
            // either way.
            try
            {
                _tcpServer.SendDataToClient(response);
            }
            catch (SocketException)
            {
                // The client hung up: there is no one left to answer.
            }
            _tcpServer.CloseConnection();
        }
    }
}
