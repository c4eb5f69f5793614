using System.IO;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// The configuration that the runtime loaded last.
    /// </summary>
    public static class VALRELIOConfigurationManager
    {
        private static VALRELIOConfiguration _current;

        /// <summary>
        /// Loads a configuration file and makes it the current one.
        /// </summary>
        public static VALRELIOConfiguration Load(string fileName)
        {
            _current = new VALRELIOConfiguration(fileName);
            return _current;
        }

        public static T GetSection<T>() where T : class
        {
            return _current.GetSection<T>();
        }

        /// <summary>
        /// A path under the application's data folder: the system section's appDataPath, or
        /// App_Data beside the configuration file.
        /// </summary>
        public static string GetAppDataStorageFullPath(string category, string relativePath)
        {
            string root = Path.Combine(Path.GetDirectoryName(_current.FileName),
                GetSection<SystemConfigSection>().AppDataPath ?? "App_Data");
            return Path.GetFullPath(Path.Combine(root, category, relativePath.Replace('\\', Path.DirectorySeparatorChar)));
        }
    }
}
