/*
 * Event data passed to AbstractRuntimeListener's start, refresh and stop callbacks, carrying the
 * configuration fixed at construction.
 */
using System;
using VALRELIO.Runtime.Config;

namespace VALRELIO.Runtime.Core
{
    public class RuntimeEventArgs : EventArgs
    {
        public RuntimeEventArgs(VALRELIOConfiguration sysConfig)
        {
            SysConfig = sysConfig;
        }

        /// <summary>
        /// The runtime's configuration.
        /// </summary>
        public VALRELIOConfiguration SysConfig { get; private set; }
    }
}
