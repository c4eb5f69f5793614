using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using VALRELIO.Runtime.Messaging.Core;
using Xunit;
using static VALRELIO.Runtime.Messaging.Tests.TestRuntime;

namespace VALRELIO.Runtime.Messaging.Tests
{
    public class RpcMemoryTests : TransportJobs
    {
        internal const int Port = 19527;

        protected override string QueueType
        {
            get { return "RpcMemory"; }
        }

        protected override string QueueAttributes
        {
            get { return $@"useAlonePort=""true"" alonePort=""{Port}"""; }
        }
    }

    public class RpcSqlTests : TransportJobs
    {
        protected override string QueueType
        {
            get { return "RpcSQL"; }
        }

        protected override string QueueAttributes
        {
            get { return $@"useAlonePort=""true"" alonePort=""{RpcMemoryTests.Port}"""; }
        }
    }
}
