namespace Trace.Direct.Lib.Service_References.SES {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Sensitivity", Namespace="http://schemas.datacontract.org/2004/07/Ses.Core.Model")]
    public enum Sensitivity : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Normal = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Personal = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Private = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Confidential = 4,
    }
}
namespace Trace.Direct.Lib.Service_References.SES {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1", ConfigurationName="SES.SecureIntegrationServiceImap")]
    public interface SecureIntegrationServiceImap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/GetMessageNumber", ReplyAction="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegr" +
            "ationServiceImap/GetMessageNumberResponse")]
        int GetMessageNumber(Trace.Direct.Lib.Service_References.SES.ReceiveRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/GetReadMessageNumber", ReplyAction="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegr" +
            "ationServiceImap/GetReadMessageNumberResponse")]
        int GetReadMessageNumber(Trace.Direct.Lib.Service_References.SES.ReceiveRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/GetMessageList", ReplyAction="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/GetMessageListResponse")]
        Trace.Direct.Lib.Service_References.SES.MessageSummary[] GetMessageList(Trace.Direct.Lib.Service_References.SES.ReceiveRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/GetMessageHeader", ReplyAction="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/GetMessageHeaderResponse")]
        Trace.Direct.Lib.Service_References.SES.SesHeader GetMessageHeader(Trace.Direct.Lib.Service_References.SES.ReceiveRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/GetMessageHeaderList", ReplyAction="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/GetMessageHeaderListResponse")]
        System.Collections.Generic.Dictionary<long, Trace.Direct.Lib.Service_References.SES.SesHeader> GetMessageHeaderList(Trace.Direct.Lib.Service_References.SES.MessageHeaderListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/GetMessage", ReplyAction="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/GetMessageResponse")]
        Trace.Direct.Lib.Service_References.SES.SesMessage GetMessage(Trace.Direct.Lib.Service_References.SES.ReceiveRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/SendMessage", ReplyAction="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/SendMessageResponse")]
        string SendMessage(Trace.Direct.Lib.Service_References.SES.SesMessage message);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/DeleteMessage", ReplyAction="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/DeleteMessageResponse")]
        bool DeleteMessage(Trace.Direct.Lib.Service_References.SES.ReceiveRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/UpdateMessageStatus", ReplyAction="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/UpdateMessageStatusResponse")]
        bool UpdateMessageStatus(Trace.Direct.Lib.Service_References.SES.ReceiveRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/SendMDN", ReplyAction="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/SendMDNResponse")]
        string SendMDN(string ReturnAddress, string FromAddress, string MessageId, string Text, Trace.Direct.Lib.Service_References.SES.DispositionType disposition);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/SentMessageStatus", ReplyAction="http://secureexchangesolutions.com/2012/SecureIntegrationServiceImap/v1/SecureIntegrati" +
            "onServiceImap/SentMessageStatusResponse")]
        Trace.Direct.Lib.Service_References.SES.SesMessageStatus[] SentMessageStatus(Trace.Direct.Lib.Service_References.SES.SesMessageStatus request);
    }
}
