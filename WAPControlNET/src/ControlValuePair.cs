/*
 * Splits a query string into name/value pairs in their original order, leaving the values still
 * URL-encoded; the request parser walks the result.
 */
using System;
using System.Collections.Generic;

namespace WAPControlNET
{
    class ControlValuePair
    {
        string _ctrl;
        string _value;

        public string Control
        {
            get { return _ctrl; }
        }

        public string Value
        {
            get { return _value; }
        }

        public ControlValuePair(string ctrl, string value)
        {
            _ctrl = ctrl;
            _value = value;
        }

        public static List<ControlValuePair> LoadFromQueryString(string query)
        {
            List<ControlValuePair> pairs = new List<ControlValuePair>();

            // RemoveEmptyEntries drops the empty pieces that doubled or trailing ampersands leave,
            // so "a=1&&b=2&" gives two pairs.
            string[] controls = query.Split(new string[]{"&"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string c in controls)
            {
                // The split is at the first '=', so "5=x=y" gives control "5" and value "x=y".
                int index = c.IndexOf("=");
                string control = c.Substring(0, index);
                string value = c.Substring(index + 1);
                pairs.Add(new ControlValuePair(control, value));
            }
            return pairs;
        }
    }
}
