namespace Trace.Direct.Lib.Service_References.SES {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SesMessageStatus", Namespace="http://schemas.datacontract.org/2004/07/Ses.Core.model")]
    public class SesMessageStatus : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MdnConfirmationDteField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MessageIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MessageStatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string fromAddressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string toAddressField;

        [System.ComponentModel.Browsable(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MdnConfirmationDte {
            get {
                return this.MdnConfirmationDteField;
            }
            set {
                if ((object.ReferenceEquals(this.MdnConfirmationDteField, value) != true)) {
                    this.MdnConfirmationDteField = value;
                    this.RaisePropertyChanged("MdnConfirmationDte");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MessageId {
            get {
                return this.MessageIdField;
            }
            set {
                if ((object.ReferenceEquals(this.MessageIdField, value) != true)) {
                    this.MessageIdField = value;
                    this.RaisePropertyChanged("MessageId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MessageStatus {
            get {
                return this.MessageStatusField;
            }
            set {
                if ((object.ReferenceEquals(this.MessageStatusField, value) != true)) {
                    this.MessageStatusField = value;
                    this.RaisePropertyChanged("MessageStatus");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string fromAddress {
            get {
                return this.fromAddressField;
            }
            set {
                if ((object.ReferenceEquals(this.fromAddressField, value) != true)) {
                    this.fromAddressField = value;
                    this.RaisePropertyChanged("fromAddress");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string toAddress {
            get {
                return this.toAddressField;
            }
            set {
                if ((object.ReferenceEquals(this.toAddressField, value) != true)) {
                    this.toAddressField = value;
                    this.RaisePropertyChanged("toAddress");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
namespace Trace.Direct.Lib.Service_References.SES {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SecureIntegrationServiceImapClient : System.ServiceModel.ClientBase<SecureIntegrationServiceImap>, SecureIntegrationServiceImap {
        
        public SecureIntegrationServiceImapClient() {
        }
        
        public SecureIntegrationServiceImapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SecureIntegrationServiceImapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SecureIntegrationServiceImapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SecureIntegrationServiceImapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public int GetMessageNumber(ReceiveRequest request) {
            return base.Channel.GetMessageNumber(request);
        }

        public int GetReadMessageNumber(ReceiveRequest request) {
            return base.Channel.GetReadMessageNumber(request);
        }

        public MessageSummary[] GetMessageList(ReceiveRequest request) {
            return base.Channel.GetMessageList(request);
        }

        public SesHeader GetMessageHeader(ReceiveRequest request) {
            return base.Channel.GetMessageHeader(request);
        }

        public System.Collections.Generic.Dictionary<long, SesHeader> GetMessageHeaderList(MessageHeaderListRequest request) {
            return base.Channel.GetMessageHeaderList(request);
        }

        public SesMessage GetMessage(ReceiveRequest request) {
            return base.Channel.GetMessage(request);
        }

        public string SendMessage(SesMessage message) {
            return base.Channel.SendMessage(message);
        }

        public bool DeleteMessage(ReceiveRequest request) {
            return base.Channel.DeleteMessage(request);
        }

        public bool UpdateMessageStatus(ReceiveRequest request) {
            return base.Channel.UpdateMessageStatus(request);
        }

        public string SendMDN(string ReturnAddress, string FromAddress, string MessageId, string Text, DispositionType disposition) {
            return base.Channel.SendMDN(ReturnAddress, FromAddress, MessageId, Text, disposition);
        }

        public SesMessageStatus[] SentMessageStatus(SesMessageStatus request) {
            return base.Channel.SentMessageStatus(request);
        }
    }
}
