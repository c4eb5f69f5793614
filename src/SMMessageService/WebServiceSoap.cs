namespace VALRELIO.Runtime.Messaging.SMMessageService {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://www.braletor.com/", ConfigurationName="SMMessageService.WebServiceSoap")]
    public interface WebServiceSoap {
        
        [OperationContractAttribute(Action="http://www.braletor.com/SendSms", ReplyAction="*")]
        SendSmsResponse SendSms(SendSmsRequest request);
        
        [OperationContractAttribute(Action="http://www.braletor.com/SendSmsBySupersky", ReplyAction="*")]
        SendSmsBySuperskyResponse SendSmsBySupersky(SendSmsBySuperskyRequest request);
        
        [OperationContractAttribute(Action="http://www.braletor.com/SendSmsByFeike", ReplyAction="*")]
        SendSmsByFeikeResponse SendSmsByFeike(SendSmsByFeikeRequest request);
    }
}
