using System.Web.Hosting;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// Facts about the application that hosts the runtime.
    /// </summary>
    public static class VALRELIOApplicationManager
    {
        /// <summary>
        /// True when the application runs inside a web server (ASP.NET hosting).
        /// </summary>
        public static bool IsWebHost
        {
            get { return HostingEnvironment.IsHosted; }
        }

        /// <summary>
        /// The web server's port, from the "ServerPort" setting; 80 when it is unset.
        /// </summary>
        public static int ServerPort
        {
            get
            {
                int port;
                string value = VALRELIOConfigurationManager.GetSection<SystemConfigSection>().AppSettings.GetValue("ServerPort");
                return int.TryParse(value, out port) ? port : 80;
            }
        }
    }
}
