/*
 * Drives the email plug-in end to end through the HTTP server against a local mail account. Each
 * test empties and refills the account's Maildir with message files, starts a Server whose plug-in
 * settings point at the local POP3 and SMTP servers, then follows rendered links as a phone would.
 * Inbox keeps fetching while the page carries a timer card, so assertions run only on the finished
 * list. The tests share the Maildir folder and the static delivery counter, and they rely on the
 * assembly-wide setting that runs tests one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Needs the POP3 and SMTP servers that .ci/mail-servers starts, with the mail user wapmail.
    /// </summary>
    public class EmailTests
    {
        /// <summary>
        /// Mailbox and Deliver write message files here, and the delete test counts the files left
        /// under its new and cur folders.
        /// </summary>
        const string Maildir = "/home/wapmail/Maildir";

        /// <summary>
        /// The settings element is named after the plug-in's DLL. The pop3Server parameter lets a
        /// test point POP3 at a host where nothing listens while SMTP stays on localhost. The value
        /// is concatenated straight into an attribute, so it must not contain a double quote.
        /// </summary>
        static Server Start(string pop3Server = "localhost")
        {
            return new Server("<PluginSettings><EmailClient.dll>" +
                "<Setting name=\"Pop3Server\" value=\"" + pop3Server + "\"/><Setting name=\"SmtpServer\" value=\"localhost\"/>" +
                "<Setting name=\"UserName\" value=\"wapmail\"/><Setting name=\"Password\" value=\"wapmail\"/>" +
                "<Setting name=\"ReplyEmailAddress\" value=\"wapmail@localhost\"/></EmailClient.dll></PluginSettings>");
        }

        static void Mailbox(params string[] subjects)
        {
            foreach (string file in Directory.GetFiles(Maildir + "/new"))
                File.Delete(file);
            foreach (string file in Directory.GetFiles(Maildir + "/cur"))
                File.Delete(file);
            for (int i = 0; i < subjects.Length; i++)
            {
                Deliver("From: Sender <sender" + i + "@localhost>\r\nSubject: " + subjects[i] + "\r\n\r\nBody of " + subjects[i] + "\r\n");
            }
        }

        /// <summary>
        /// Appended to each file name so that two deliveries in the same clock tick still get
        /// distinct names.
        /// </summary>
        static int _delivered;

        static string Deliver(string headersAndBody)
        {
            // A file name looks like <ticks>.<counter>.test, for example the first delivery in a
            // run ends in ".0.test".
            string file = Maildir + "/new/" + DateTime.Now.Ticks + "." + _delivered++ + ".test";
            // Prepends a fixed Date header to each message and returns the path, so a caller can
            // change the file afterwards, as the chmod step does.
            File.WriteAllText(file, "Date: Mon, 14 Dec 2026 10:00:00 +0000\r\n" + headersAndBody);
            return file;
        }

        /// <summary>
        /// Follows the Inbox link, and the page's refresh timer while the list downloads.
        /// </summary>
        static string Inbox(Server server, string page)
        {
            page = server.Get(Server.Link(page, "Inbox"));
            // While the page holds a card with an ontimer URL, waits 200 ms and requests that URL,
            // HTML-decoding &amp; back to &. The loop has no upper bound, so a page that always
            // carries a timer keeps it running.
            for (Match timer; (timer = Regex.Match(page, "<card ontimer=\"([^\"]*)\">")).Success; )
            {
                Thread.Sleep(200);
                page = server.Get(WebUtility.HtmlDecode(timer.Groups[1].Value));
            }
            return page;
        }

        [Fact]
        public void InboxListsSubjectsAndAMessageOpensAndIsRepliedTo()
        {
            Mailbox("Hello", "Minutes");
            using (Server server = Start())
            {
                string inbox = Inbox(server, server.Open("Email Client"));
                // Link asserts that the link exists, so this checks that the second subject is
                // listed; the returned path is not needed.
                Server.Link(inbox, "Minutes");

                string message = server.Get(Server.Link(inbox, "Hello"));
                Assert.Contains("From: sender0@localhost<br/>Body of Hello<br/>", message);

                string reply = server.Get(Server.Link(message, "Reply"));
                // The reply form is prefilled, with the sender's address in input c4 and the
                // subject prefixed "RE: " in c5.
                Assert.Contains("<input name=\"c4\" size=\"20\" value=\"sender0@localhost\"/>", reply);
                Assert.Contains("<input name=\"c5\" size=\"20\" value=\"RE: Hello\"/>", reply);
            }
        }

        [Fact]
        public void MessagesWithABareFromNoSubjectOrAnUnquotedBoundaryAreListedAndOpen()
        {
            // Empties the box, then writes raw messages whose headers Mailbox cannot produce.
            Mailbox();
            Deliver("From: bob@localhost\r\nSubject: Bare\r\n\r\nBody of Bare\r\n");
            Deliver("From: Ann <ann@localhost>\r\n\r\nBody without subject\r\n");
            Deliver("From: Cy <cy@localhost>\r\nSubject: Parts\r\nContent-Type: multipart/mixed; boundary=XyZ123\r\n\r\n" +
                "--XyZ123\r\nContent-Type: text/plain\r\n\r\nPlain part\r\n--XyZ123--\r\n");
            using (Server server = Start())
            {
                string inbox = Inbox(server, server.Open("Email Client"));

                Assert.Contains("From: bob@localhost<br/>Body of Bare<br/>", server.Get(Server.Link(inbox, "Bare")));
                // A message without a Subject header is listed under the text "(no subject)".
                Assert.Contains("Body without subject", server.Get(Server.Link(inbox, "(no subject)")));
                Assert.Contains("From: cy@localhost<br/>Plain part<br/>", server.Get(Server.Link(inbox, "Parts")));
            }
        }

        [Fact]
        public void SentMessageIsListedByALaterInbox()
        {
            Mailbox();
            using (Server server = Start())
            {
                string form = server.Get(Server.Link(server.Open("Email Client"), "New Message"));
                // The Send link holds $(c4), $(c5) and $(c6) variables that a phone fills from its
                // inputs. The test substitutes URL-encoded values itself, with %40 for @ and + for
                // a space.
                string send = Server.Link(form, "Send").Replace("$(c4)", "wapmail%40localhost")
                    .Replace("$(c5)", "Sent+from+the+phone").Replace("$(c6)", "Hi");

                // frmMain turns any exception into an "Error: " page, so its absence shows that
                // sending succeeded.
                Assert.DoesNotContain("Error:", server.Get(send));

                string inbox = "";
                // The sent message arrives through SMTP after a delay, so this reopens the plug-in
                // up to 20 times, 200 ms apart, for about four seconds in all.
                for (int i = 0; i < 20 && !inbox.Contains("Sent from the phone"); i++)
                {
                    Thread.Sleep(200);
                    inbox = Inbox(server, server.Open("Email Client"));
                }
                Server.Link(inbox, "Sent from the phone");
            }
        }

        [Fact]
        public void DeletedMessageLeavesTheInboxAndOthersStillOpen()
        {
            Mailbox("First", "Second", "Third");
            using (Server server = Start())
            {
                string inbox = Inbox(server, server.Open("Email Client"));
                // Opens the first message and follows its Delete link; the page that comes back is
                // used as the starting point for the next Inbox.
                string menu = server.Get(Server.Link(server.Get(Server.Link(inbox, "First")), "Delete"));

                inbox = Inbox(server, menu);
                Assert.DoesNotContain("First", inbox);
                Assert.Contains("Body of Third", server.Get(Server.Link(inbox, "Third")));
            }
            // Closing the window ends the POP3 session, which removes the deleted message for good.
            Assert.Equal(2, Directory.GetFiles(Maildir + "/cur").Length + Directory.GetFiles(Maildir + "/new").Length);
        }

        /// <summary>
        /// Runs two phases: first an unreachable POP3 host, then a message file the POP3 server
        /// cannot read.
        /// </summary>
        [Fact]
        public void Pop3ErrorsAreShownAndTheServerGoesOn()
        {
            // Nothing listens on this loopback address: .ci/mail-servers binds POP3 to 127.0.0.1.
            using (Server server = Start("127.0.0.2"))
            {
                // The failure comes back as page text rather than a failed request, and the index
                // request after it shows that the server still answers.
                Assert.Contains("Error: ", Inbox(server, server.Open("Email Client")));
                Assert.Contains("Email Client", server.Get("/"));
            }

            // A message the POP3 server cannot read gets an error reply while the list downloads.
            Mailbox("Readable");
            // Removes all permissions from one message file before the server starts, and
            // WaitForExit makes sure the change is done first. The next Mailbox can still delete
            // the file, because deleting depends on the folder's permissions.
            Process.Start("chmod", "000 " + Deliver("Subject: Unreadable\r\n\r\nBody\r\n")).WaitForExit();
            using (Server server = Start())
            {
                // Expects the POP3 server's -ERR reply text to appear in the error.
                Assert.Contains("Error: -ERR", Inbox(server, server.Open("Email Client")));
                Assert.Contains("Email Client", server.Get("/"));
            }
        }
    }
}
