/*
 * Reads text files through the text reader plug-in, with its folder set to a new temp folder and
 * pages of 10 characters. It checks the listing, the paging, requests for files outside the
 * folder, and a folder that does not exist.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class TextReaderTests
    {
        static string Settings(string folder)
        {
            return "<PluginSettings><TextReader.dll><Setting name=\"TextFileDirectory\" value=\"" + folder +
                "\"/><Setting name=\"PageSize\" value=\"10\"/></TextReader.dll></PluginSettings>";
        }

        [Fact]
        public void FilesAreListedAndReadAPageAtATime()
        {
            string texts = Server.NewFolder();
            // 20 characters at a page size of 10 give two pages: "0123456789", then "abcdefghij",
            // and the last page has no Next Page link.
            File.WriteAllText(Path.Combine(texts, "story.txt"), "0123456789abcdefghij");
            File.WriteAllText(Path.Combine(texts, "notes.txt"), "notes");
            using (Server server = new Server(Settings(texts)))
            {
                string list = server.Open("Text Reader");
                // Files are listed by name without their .txt extension.
                Server.Link(list, "notes");

                string first = server.Get(Server.Link(list, "story"));
                Assert.Contains("0123456789<br/>", first);

                string last = server.Get(Server.Link(first, "Next Page.."));
                Assert.Contains("abcdefghij<br/>", last);
                Assert.DoesNotContain("Next Page", last);
            }
        }

        [Fact]
        public void FileOutsideTheFolderIsRefusedAndAnUnlistableFolderShowsTheError()
        {
            string texts = Server.NewFolder();
            string outside = Path.Combine(Server.NewFolder(), "secret.txt");
            File.WriteAllText(outside, "secret");
            using (Server server = new Server(Settings(texts)))
            {
                string path = Server.Link(server.Get("/"), "Text Reader");

                // Sends a Next Page postback (ctrlID=0) with the hidden values 1 and 2 set
                // directly, naming an absolute path outside the folder. The file's text must not
                // come back.
                Assert.DoesNotContain("secret", server.Get(path + "&ctrlID=0&2=0&1=" + outside));
                // Uses the same trick with a relative path that climbs out of the folder into the
                // sibling temp folder holding the file.
                Assert.DoesNotContain("secret", server.Get(path + "&ctrlID=0&2=0&1=" + texts + "/../" + Path.GetFileName(Path.GetDirectoryName(outside)) + "/secret.txt"));
            }
            using (Server server = new Server(Settings(Path.Combine(texts, "missing"))))
            {
                // When the folder cannot be listed, the exception text is shown on the page.
                Assert.Contains("Could not find a part of the path", server.Open("Text Reader"));
            }
        }
    }
}
