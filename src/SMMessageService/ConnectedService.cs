namespace VALRELIO.Runtime.Messaging.SMMessageService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://www.vendor.example/")]
    public class SendSmsByFeikeRequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobile;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string text;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string username;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string password;
        
        public SendSmsByFeikeRequestBody() {
        }
        
        public SendSmsByFeikeRequestBody(string mobile, string text, string username, string password) {
            this.mobile = mobile;
            this.text = text;
            this.username = username;
            this.password = password;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://www.braletor.com/")]
    public class SendSmsRequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobile;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string text;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string username;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string password;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://www.braletor.com/")]
    public class SendSmsResponseBody {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int SendSmsResult;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://www.braletor.com/")]
    public class SendSmsBySuperskyRequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string mobile;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string text;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string username;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string password;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://www.braletor.com/")]
    public class SendSmsBySuperskyResponseBody {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int SendSmsBySuperskyResult;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://www.vendor.example/")]
    public class SendSmsByFeikeResponseBody {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int SendSmsByFeikeResult;
        
        public SendSmsByFeikeResponseBody() {
        }
        
        public SendSmsByFeikeResponseBody(int SendSmsByFeikeResult) {
            this.SendSmsByFeikeResult = SendSmsByFeikeResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WebServiceSoapClient : System.ServiceModel.ClientBase<VALRELIO.Runtime.Messaging.SMMessageService.WebServiceSoap>, VALRELIO.Runtime.Messaging.SMMessageService.WebServiceSoap {
        
        public WebServiceSoapClient() {
        }
        
        public WebServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WebServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WebServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WebServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALRELIO.Runtime.Messaging.SMMessageService.SendSmsResponse VALRELIO.Runtime.Messaging.SMMessageService.WebServiceSoap.SendSms(VALRELIO.Runtime.Messaging.SMMessageService.SendSmsRequest request) {
            return base.Channel.SendSms(request);
        }
        
        public int SendSms(string mobile, string text, string username, string password) {
            VALRELIO.Runtime.Messaging.SMMessageService.SendSmsRequest inValue = new VALRELIO.Runtime.Messaging.SMMessageService.SendSmsRequest();
            inValue.Body = new VALRELIO.Runtime.Messaging.SMMessageService.SendSmsRequestBody();
            inValue.Body.mobile = mobile;
            inValue.Body.text = text;
            inValue.Body.username = username;
            inValue.Body.password = password;
            VALRELIO.Runtime.Messaging.SMMessageService.SendSmsResponse retVal = ((VALRELIO.Runtime.Messaging.SMMessageService.WebServiceSoap)(this)).SendSms(inValue);
            return retVal.Body.SendSmsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALRELIO.Runtime.Messaging.SMMessageService.SendSmsBySuperskyResponse VALRELIO.Runtime.Messaging.SMMessageService.WebServiceSoap.SendSmsBySupersky(VALRELIO.Runtime.Messaging.SMMessageService.SendSmsBySuperskyRequest request) {
            return base.Channel.SendSmsBySupersky(request);
        }
        
        public int SendSmsBySupersky(string mobile, string text, string username, string password) {
            VALRELIO.Runtime.Messaging.SMMessageService.SendSmsBySuperskyRequest inValue = new VALRELIO.Runtime.Messaging.SMMessageService.SendSmsBySuperskyRequest();
            inValue.Body = new VALRELIO.Runtime.Messaging.SMMessageService.SendSmsBySuperskyRequestBody();
            inValue.Body.mobile = mobile;
            inValue.Body.text = text;
            inValue.Body.username = username;
            inValue.Body.password = password;
            VALRELIO.Runtime.Messaging.SMMessageService.SendSmsBySuperskyResponse retVal = ((VALRELIO.Runtime.Messaging.SMMessageService.WebServiceSoap)(this)).SendSmsBySupersky(inValue);
            return retVal.Body.SendSmsBySuperskyResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VALRELIO.Runtime.Messaging.SMMessageService.SendSmsByFeikeResponse VALRELIO.Runtime.Messaging.SMMessageService.WebServiceSoap.SendSmsByFeike(VALRELIO.Runtime.Messaging.SMMessageService.SendSmsByFeikeRequest request) {
            return base.Channel.SendSmsByFeike(request);
        }
        
        public int SendSmsByFeike(string mobile, string text, string username, string password) {
            VALRELIO.Runtime.Messaging.SMMessageService.SendSmsByFeikeRequest inValue = new VALRELIO.Runtime.Messaging.SMMessageService.SendSmsByFeikeRequest();
            inValue.Body = new VALRELIO.Runtime.Messaging.SMMessageService.SendSmsByFeikeRequestBody();
            inValue.Body.mobile = mobile;
            inValue.Body.text = text;
            inValue.Body.username = username;
            inValue.Body.password = password;
            VALRELIO.Runtime.Messaging.SMMessageService.SendSmsByFeikeResponse retVal = ((VALRELIO.Runtime.Messaging.SMMessageService.WebServiceSoap)(this)).SendSmsByFeike(inValue);
            return retVal.Body.SendSmsByFeikeResult;
        }
    }
}
