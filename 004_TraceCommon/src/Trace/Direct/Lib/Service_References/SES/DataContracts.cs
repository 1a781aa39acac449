using System.Runtime.Serialization;

namespace Trace.Direct.Lib.Service_References.SES
{
    // The data contracts that the SecureIntegrationServiceImap proxy (Reference.cs) passes. Nothing
    // in this code reads their contents, so they carry only their wire names; a reply's members
    // are kept in ExtensionData.

    [DataContract(Name = "ReceiveRequest", Namespace = "http://schemas.datacontract.org/2004/07/Ses.Core.Model")]
    public class ReceiveRequest : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name = "MessageHeaderListRequest", Namespace = "http://schemas.datacontract.org/2004/07/Ses.Core.Model")]
    public class MessageHeaderListRequest : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name = "MessageSummary", Namespace = "http://schemas.datacontract.org/2004/07/Ses.Core.Model")]
    public class MessageSummary : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name = "SesHeader", Namespace = "http://schemas.datacontract.org/2004/07/Ses.Core.Model")]
    public class SesHeader : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name = "SesMessage", Namespace = "http://schemas.datacontract.org/2004/07/Ses.Core.Model")]
    public class SesMessage : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
