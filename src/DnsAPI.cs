/*
 * Looks up the MX records of a domain through the Windows DNS API via P/Invoke. ResolveMxAddress
 * runs DnsQuery_W and walks the returned linked list of records. It collects the exchange host
 * name of each MX record, then frees the native list before returning the names as a string array.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections;

namespace VALRELIO.Runtime.Messaging
{
    internal static class DnsAPI
    {
        [DllImport("dnsapi.dll", EntryPoint = "DnsQuery_W", CharSet = CharSet.Unicode, SetLastError = true,
            ExactSpelling = true)]
        private static extern int DnsQuery([MarshalAs(UnmanagedType.VBByRefStr)]ref String pszName, DnsType wType,
            DnsOptions options, int aipServers, ref IntPtr ppQueryResults, int pReserved);

        [DllImport("dnsapi.dll", EntryPoint = "DnsRecordListFree", ExactSpelling = true)]
        private static extern void DnsRecordListFree(IntPtr pRecordList, DnsFreeType freeType);

        private enum DnsFreeType
        {
            DnsFreeRecordList = 1,
        }

        private enum DnsOptions
        {
            DNS_QUERY_STANDARD = 0,
        }
        private enum DnsType
        {
            DNS_TYPE_A = 1,
            DNS_TYPE_MX = 15,
        }

        /// <summary>
        /// Mirrors the native DNS record header followed by the MX data (exchange name pointer,
        /// preference, padding); field order and sizes must not change, or PtrToStructure reads the
        /// wrong offsets.
        /// </summary>
        private struct DnsResultData
        {
            public IntPtr pNext;
            public string pName;
            public short wType;
            public short wDataLength;
            public int flags;
            public int dwTtl;
            public int dwReserved;
            public IntPtr pNameExchange;
            public short wPreference;
            public short Pad;
        }
        public static string[] ResolveMxAddress(ref string domain)
        {
            IntPtr ptrResult = IntPtr.Zero;
            IntPtr p = IntPtr.Zero;
            int num = DnsAPI.DnsQuery(ref domain, DnsAPI.DnsType.DNS_TYPE_MX, DnsAPI.DnsOptions.DNS_QUERY_STANDARD, 0, ref p, 0);
            // DnsQuery returns zero on success; any other value is passed on as a Win32Exception
            // carrying that code.
            if (num != 0)
            {
                throw new Win32Exception(num);
            }

            DnsResultData dns = new DnsResultData();

            ArrayList list = new ArrayList();
            ptrResult = p;
            while (!ptrResult.Equals(IntPtr.Zero))
            {
                dns = (DnsResultData)Marshal.PtrToStructure(ptrResult, typeof(DnsResultData));
                // The list can hold records of other types. 15 is the MX type and only those
                // records add a name, so the result can be an empty array.
                if (dns.wType == 15)
                {
                    list.Add(Marshal.PtrToStringAuto(dns.pNameExchange));
                }
                ptrResult = dns.pNext;
            }
            // Freed through the head pointer p, not ptrResult, which is zero by the time the loop
            // ends.
            DnsAPI.DnsRecordListFree(p, DnsAPI.DnsFreeType.DnsFreeRecordList);

            return ((string[])list.ToArray(typeof(string)));
        }
    }
}
