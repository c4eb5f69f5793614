// Part of the stand-ins (see AppMessageProxy.cs, AccessGateServiceProvider.cs).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VALRELIO.Stubs
{
    /// <summary>
    /// The host's app settings, read from its configuration file on each call, so that a changed
    /// setting is seen at once.
    /// </summary>
    internal static class HostSettings
    {
        public static string Get(string key)
        {
            string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (!File.Exists(file))
            {
                return null;
            }
            return XDocument.Load(file).Root.Elements("appSettings").Elements("add")
                .Where(add => (string)add.Attribute("key") == key)
                .Select(add => (string)add.Attribute("value"))
                .FirstOrDefault();
        }
    }
}
