using System.Collections.Generic;
using System.Xml.Linq;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// The &lt;add key="" value="" /&gt; children of an element.
    /// </summary>
    public class SettingCollection
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public SettingCollection(XElement element)
        {
            if (element != null)
            {
                foreach (XElement add in element.Elements("add"))
                {
                    _values[(string)add.Attribute("key")] = (string)add.Attribute("value");
                }
            }
        }

        /// <summary>
        /// The value, or null when the key is absent.
        /// </summary>
        public string GetValue(string key)
        {
            string value;
            return _values.TryGetValue(key, out value) ? value : null;
        }
    }
}
