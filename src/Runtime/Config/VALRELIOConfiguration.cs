using System;
using System.IO;
using System.Xml.Linq;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// One configuration file. Each section is the element named after its class without
    /// "ConfigSection", in camel case: SystemConfigSection reads &lt;system&gt;,
    /// MessagingConfigSection reads &lt;messaging&gt;.
    /// </summary>
    public class VALRELIOConfiguration
    {
        private readonly XElement _root;

        public VALRELIOConfiguration(string fileName)
        {
            FileName = Path.GetFullPath(fileName);
            _root = XDocument.Load(FileName).Root;
        }

        public string FileName { get; private set; }

        public T GetSection<T>() where T : class
        {
            string name = typeof(T).Name.Replace("ConfigSection", string.Empty);
            name = char.ToLowerInvariant(name[0]) + name.Substring(1);
            XElement element = _root.Element(name) ?? new XElement(name);
            return (T)Activator.CreateInstance(typeof(T), element);
        }
    }
}
