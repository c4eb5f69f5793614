/*
 * Two persistence choices: Memory (0, the enum's default value) and SQL (1).
 */
using System;

namespace VALRELIO.Runtime.Messaging.Core.Instruments
{
    internal enum PersistentMode
    {
        Memory = 0,

        SQL = 1
    }
}
