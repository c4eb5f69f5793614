using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ServiceModel;
using System.Diagnostics;

namespace VALRELIO.Runtime.Messaging.SMMessageService
{
    [MessageContract(IsWrapped=false)]
    [DebuggerStepThrough()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public partial class SendSmsRequest
    {
        [MessageBodyMember(Namespace="http://www.braletor.com/", Order=0, Name="SendSms")]
        public SendSmsRequestBody Body;
        
        public SendSmsRequest()
        {
        }
        
        public SendSmsRequest(SendSmsRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    [MessageContract(IsWrapped=false)]
    [DebuggerStepThrough()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public partial class SendSmsResponse
    {
        [MessageBodyMember(Namespace="http://www.braletor.com/", Order=0, Name="SendSmsResponse")]
        public SendSmsResponseBody Body;
        
        public SendSmsResponse()
        {
        }
        
        public SendSmsResponse(SendSmsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [MessageContract(IsWrapped=false)]
    [DebuggerStepThrough()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public partial class SendSmsBySuperskyRequest
    {
        [MessageBodyMember(Namespace="http://www.braletor.com/", Order=0, Name="SendSmsBySupersky")]
        public SendSmsBySuperskyRequestBody Body;
        
        public SendSmsBySuperskyRequest()
        {
        }
        
        public SendSmsBySuperskyRequest(SendSmsBySuperskyRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [MessageContract(IsWrapped=false)]
    [DebuggerStepThrough()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public partial class SendSmsBySuperskyResponse
    {
        [MessageBodyMember(Namespace="http://www.braletor.com/", Order=0, Name="SendSmsBySuperskyResponse")]
        public SendSmsBySuperskyResponseBody Body;
    }


    [MessageContract(IsWrapped=false)]
    [DebuggerStepThrough()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public partial class SendSmsByFeikeRequest
    {
        [MessageBodyMember(Namespace="http://www.braletor.com/", Order=0, Name="SendSmsByFeike")]
        public SendSmsByFeikeRequestBody Body;
        
        public SendSmsByFeikeRequest()
        {
        }
        
        public SendSmsByFeikeRequest(SendSmsByFeikeRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    [MessageContract(IsWrapped=false)]
    [DebuggerStepThrough()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public partial class SendSmsByFeikeResponse
    {
        [MessageBodyMember(Namespace="http://www.braletor.com/", Order=0, Name="SendSmsByFeikeResponse")]
        public SendSmsByFeikeResponseBody Body;       
    }
}
