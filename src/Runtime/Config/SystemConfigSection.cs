/*
 * Reads the <system> element's appDataPath and its appSettings entries.
 */
using System.Xml.Linq;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// &lt;system appDataPath="..."&gt;&lt;appSettings&gt;&lt;add key="" value="" /&gt;...
    /// </summary>
    public class SystemConfigSection
    {
        public SystemConfigSection(XElement element)
        {
            AppDataPath = (string)element.Attribute("appDataPath");
            // When <appSettings> is missing, Element returns null and the collection is empty;
            // AppDataPath is null when its attribute is absent.
            AppSettings = new SettingCollection(element.Element("appSettings"));
        }

        public string AppDataPath { get; private set; }

        public SettingCollection AppSettings { get; private set; }
    }
}
