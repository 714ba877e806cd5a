using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

/*
 * How to use this template:
 * * Copy this template to a new file in the same directory, e.g. copy "WAPControlPlugin.cs" to "WAPClockPlugin.cs"
 * * Rename all "WAPControlPlugin" occurrences to the name of your plugin
 * * Add the cs file to the .csproj, e.g. "<Compile Include="WAPClockPlugin.cs" />" 
 */

namespace Plugin
{
  public class WAPControlPlugin : IPlugin
  {
    private const int ID_NEXT_PAGE = 0;
    private const int ID_OPEN_FILE_BASE = 100;
    private const int ID_FILE_NAME = 1;
    private const int ID_PAGE_NUMBER = 2;
    private string[] _textFiles;
    private ISettings _settings;

    public WAPControlPlugin()
    {
    }

    public string GetPluginName()
    {
      // (required) Plugin name goes here
      return "Text Reader";
    }

    public string GetPluginAuthor()
    {
      // (required) Author goes here
      return "Sample Author";
    }

    public string GetPluginDescription()
    {
      // (optional) Provide a description that appears in the settings page
      return "Displays text files on your phone";
    }

    public ISettings Settings
    {
      set
      {
        _settings = value;
      }
      get
      {
        return _settings;
      }
    }


    /// <summary>
    /// (Optional) Use this to define additional plugin settings as key/value pairs. 
    /// </summary>
    /// <returns>A list of app Settings</returns>
    public List<Setting> GetAvailableSettings()
    {
      List<Setting> settings = new List<Setting>();
      settings.Add(new Setting("TextFileDirectory", @"c:\"));
      settings.Add(new Setting("PageSize", "1024"));
      return settings;
    }

    /// <summary>
    /// (Required) Controls what the page displays, and what to do in case of postbacks
    /// </summary>
    /// <param name="page">represents the page that that was sent as a result of a post back, or if 
    /// page.ActivatedControl is null, the default page</param>
    /// <returns>The PluginPage that will be sent back to the phone represented as an XML string</returns>
    public PluginPage HandlePostBack(PluginPage page)
    {
      PluginPage reply = new PluginPage();

      if (page.ActivatedControl != null)
      {
        if (page.ActivatedControl.ID >= ID_OPEN_FILE_BASE)
        {
          // Button IDs map back to _textFiles by offset: ID 103 opens _textFiles[3]. This relies
          // on _textFiles still holding the list built when the buttons were rendered.
          string fileName = _textFiles[page.ActivatedControl.ID-ID_OPEN_FILE_BASE];
          RenderTextFilePage(ref reply, fileName, 0);
        }
        else if (page.ActivatedControl.ID == ID_NEXT_PAGE)
        {
          // The current page number and file name come back from the hidden controls added in
          // RenderTextFilePage, so each request carries its own reading position.
          int pageNbr = int.Parse(page.GetControl(ID_PAGE_NUMBER).Data);
          pageNbr ++;
          string fileName = page.GetControl(ID_FILE_NAME).Data;
          // The file name arrives from the phone, so it is only opened when its full path lies
          // under the configured folder.
          if (IsInTextFileDirectory(fileName))
            RenderTextFilePage(ref reply, fileName, pageNbr);
        }
      }
      else
      {
        // show the file list
        try
        {
          _textFiles = Directory.GetFiles(Settings.GetSetting("TextFileDirectory"), "*.txt");
        }
        catch (Exception ex)
        {
          reply.AddControl(ID_NEXT_PAGE, ControlType.TEXT, ex.Message);
        }
        // Stays null when listing the folder fails before any list was built, so the error label
        // is shown alone.
        if (_textFiles != null)
          for (int i = 0; i < _textFiles.Length; i++)
            reply.AddControl(ID_OPEN_FILE_BASE + i, ControlType.DO_POSTBACK, Path.GetFileNameWithoutExtension(_textFiles[i]));   
      }
      return reply;
    }

    private bool IsInTextFileDirectory(string fileName)
    {
      if (string.IsNullOrEmpty(fileName))
        return false;
      string dir = Settings.GetSetting("TextFileDirectory");
      string baseDir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
      // The trailing separator stops a sibling folder with the same prefix from matching, e.g.
      // c:\texts2\a.txt against base c:\texts.
      if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
        baseDir += Path.DirectorySeparatorChar;
      string fullPath = Path.GetFullPath(fileName);
      return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
    }

    private void RenderTextFilePage(ref PluginPage page, string fileName, int pageNbr)
    {
      int pageSize = int.Parse(Settings.GetSetting("PageSize"));
      byte[] text = new byte[pageSize];

      StreamReader reader = File.OpenText(fileName);

      // Get to the page requested and read it
      reader.BaseStream.Seek((pageNbr * pageSize), SeekOrigin.Begin);
      int bytesRead = reader.BaseStream.Read(text, 0, pageSize);
      // Decoding is per page as ASCII, so any byte outside ASCII shows as a substitute character.
      string visibleText = Encoding.ASCII.GetString(text,0, bytesRead);

      // Add the information to the output phone page
      page.AddControl(ID_NEXT_PAGE, ControlType.TEXT, visibleText);
      page.AddControl(ID_PAGE_NUMBER, ControlType.HIDDEN, pageNbr.ToString());
      page.AddControl(ID_FILE_NAME, ControlType.HIDDEN, fileName);

      // If there's more, add the (hideable) option to read the rest of the file
      if (reader.BaseStream.Length > (pageNbr * pageSize) + pageSize)
        page.AddControl(ID_NEXT_PAGE, ControlType.DO_POSTBACK, "Next Page..");

      reader.Close();
    }

  }
}
