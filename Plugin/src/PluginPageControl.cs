namespace Plugin
{
    /// <summary>
    /// One control of a PluginPage: its ID, its kind and the text or value it holds.
    /// </summary>
    public class PluginPageControl
    {
        private int _id;
        private ControlType _type;
        private string _data;

        public PluginPageControl(int id, ControlType type, string data)
        {
            _id = id;
            _type = type;
            _data = data;
        }

        public int ID
        {
            get { return _id; }
        }

        public string Data
        {
            get { return _data; }
        }

        public ControlType GetControlType()
        {
            return _type;
        }
    }
}
