/*
 * Holds one plugin page: an ordered list of controls plus a plugin ID, an activated control, a
 * request string and a refresh interval. Controls keep the order they were added in, and are
 * looked up by ID.
 */
using System;
using System.Collections.Generic;

namespace Plugin
{
    public class PluginPage
    {

        private List<PluginPageControl> _list;
        private int _pluginID;
        private PluginPageControl _activatedCtrl;
        private string _requestString;
        private float _refreshInterval;

        public PluginPage()
        {
            _list = new List<PluginPageControl>();
        }

        /// <summary>
        /// Wraps the arguments in a new PluginPageControl and appends it, without checking whether
        /// a control with that id already exists.
        /// </summary>
        public void AddControl(int id, ControlType control, String data)
        {
            PluginPageControl ctrl = new PluginPageControl(id, control, data);
            _list.Add(ctrl);
        }

        public void AddControl(PluginPageControl ctrl)
        {
            _list.Add(ctrl);
        }

        /// <summary>
        /// Scans in insertion order, so when IDs repeat the first one added wins; returns null when
        /// nothing matches, including on an empty page.
        /// </summary>
        public PluginPageControl GetControl(int id)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].ID == id)
                {
                    return _list[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the internal list itself, so a caller that adds or removes items changes this
        /// page's controls.
        /// </summary>
        public List<PluginPageControl> GetControls()
        {
            return _list;
        }

        public int PluginID
        {
            get
            {
                return _pluginID;
            }
            set
            {
                _pluginID = value;
            }
        }

        public PluginPageControl ActivatedControl
        {
            get
            {
                return _activatedCtrl;
            }
            set
            {
                _activatedCtrl = value;
            }
        }

        public String RequestString
        {
            get
            {
                return _requestString;
            }
            set
            {
                _requestString = value;
            }
        }

        public float RefreshInterval
        {
            get
            {
                return _refreshInterval;
            }
            set
            {
                _refreshInterval = value;
            }
        }
    }
}
