using System;
using System.Linq;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Messaging;

namespace VALRELIO.Runtime.Example
{
    /// <summary>
    /// Does the runtime's part, and no more: loads the configuration file named on the command line,
    /// creates the runtime listeners that the messaging assembly holds, starts them, and stops them
    /// when standard input ends.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Example.exe <configuration file>");
                return 2;
            }
            var e = new RuntimeEventArgs(VALRELIOConfigurationManager.Load(args[0]));
            var listeners = typeof(MessageSenderFactory).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(AbstractRuntimeListener).IsAssignableFrom(t))
                .Select(t => (AbstractRuntimeListener)Activator.CreateInstance(t, true))
                .ToList();
            listeners.ForEach(l => l.OnStart(e));
            Console.WriteLine("Messaging started from {0}; end of input stops it.", e.SysConfig.FileName);
            while (Console.ReadLine() != null)
            {
            }
            listeners.ForEach(l => l.OnStop(e));
            Console.WriteLine("Messaging stopped.");
            return 0;
        }
    }
}
