// Stand-in for the SMS gateway web service that SendSMSink calls, which can't be had here. It hosts
// the project's WebServiceSoap contract over SOAP at the address given on its command line, writes
// each call (operation, mobile, text, user name, password) as one line to the records file, and
// answers with the number of that record. End of input stops it.
using System;
using System.IO;
using System.ServiceModel;
using VALRELIO.Runtime.Messaging.SMMessageService;

namespace VALRELIO.Stubs.SmsGateway
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono SmsGateway.exe <address, e.g. http://127.0.0.1:8088/sms/WebService.asmx> <records file>");
                return 2;
            }
            SmsGatewayService.RecordsFile = Path.GetFullPath(args[1]);
            var host = new ServiceHost(typeof(SmsGatewayService), new Uri(args[0]));
            host.AddServiceEndpoint(typeof(WebServiceSoap), new BasicHttpBinding(), "");
            host.Open();
            Console.WriteLine("SMS gateway stand-in at {0}, recording to {1}", args[0], SmsGatewayService.RecordsFile);
            while (Console.ReadLine() != null)
            {
            }
            host.Close();
            return 0;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    internal class SmsGatewayService : WebServiceSoap
    {
        public static string RecordsFile;

        private int _count;

        public SendSmsResponse SendSms(SendSmsRequest request)
        {
            var body = request.Body;
            return new SendSmsResponse(new SendSmsResponseBody { SendSmsResult = Record("SendSms", body.mobile, body.text, body.username, body.password) });
        }

        public SendSmsBySuperskyResponse SendSmsBySupersky(SendSmsBySuperskyRequest request)
        {
            var body = request.Body;
            return new SendSmsBySuperskyResponse
            {
                Body = new SendSmsBySuperskyResponseBody { SendSmsBySuperskyResult = Record("SendSmsBySupersky", body.mobile, body.text, body.username, body.password) }
            };
        }

        public SendSmsByFeikeResponse SendSmsByFeike(SendSmsByFeikeRequest request)
        {
            var body = request.Body;
            return new SendSmsByFeikeResponse
            {
                Body = new SendSmsByFeikeResponseBody(Record("SendSmsByFeike", body.mobile, body.text, body.username, body.password))
            };
        }

        private int Record(string operation, string mobile, string text, string userName, string password)
        {
            File.AppendAllText(RecordsFile, string.Join("\t", operation, "mobile=" + mobile, "text=" + text,
                "username=" + userName, "password=" + password) + Environment.NewLine);
            return ++_count;
        }
    }
}
