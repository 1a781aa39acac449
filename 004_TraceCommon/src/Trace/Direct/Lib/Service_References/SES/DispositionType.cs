using System.CodeDom.Compiler;
using System.Runtime.Serialization;

namespace Trace.Direct.Lib.Service_References.SES
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="DispositionType", Namespace="http://schemas.datacontract.org/2004/07/Ses.Core.Model")]
    public enum DispositionType
    {
        [EnumMember]
        Dispatched,
        [EnumMember]
        Displayed,
        [EnumMember]
        Processed,
        [EnumMember]
        Deleted,
        [EnumMember]
        Failed,
    }
}
