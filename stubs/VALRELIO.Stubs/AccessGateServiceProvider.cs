// Stand-in for the access gateway (service registry and platform id), which can't be had here.
// It answers from the host's app settings: "AccessGate.PlatId", and "AccessGate.Service.<code>"
// as "host:port" entries separated by commas. Unset settings give nothing.
using System.Collections.Generic;
using System.Linq;

namespace VALRELIO.Services.AccessGate.Api
{
    public class IpPort
    {
        public string IpAddress { get; set; }

        public int Port { get; set; }
    }

    public class AccessGateServiceProvider
    {
        private static readonly AccessGateServiceProvider _instance = new AccessGateServiceProvider();

        public static AccessGateServiceProvider Instance
        {
            get { return _instance; }
        }

        public long? PlatId
        {
            get
            {
                long platId;
                return long.TryParse(VALRELIO.Stubs.HostSettings.Get("AccessGate.PlatId"), out platId) ? platId : (long?)null;
            }
        }

        public List<IpPort> GetServiceAddrByServiceCode(string serviceCode)
        {
            string value = VALRELIO.Stubs.HostSettings.Get("AccessGate.Service." + serviceCode) ?? string.Empty;
            return value.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Trim().Split(':'))
                .Select(parts => new IpPort { IpAddress = parts[0], Port = parts.Length > 1 ? int.Parse(parts[1]) : 0 })
                .ToList();
        }
    }
}
