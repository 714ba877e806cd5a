using Plugin;

namespace WAPControlNET
{
    /// <summary>
    /// A loaded plug-in and the file name of its DLL, which names its settings in PluginSettings.xml.
    /// </summary>
    public struct PluginData
    {
        public IPlugin Instance;
        public string DllName;
    }
}
