using System.CodeDom.Compiler;
using System.Runtime.Serialization;

namespace Trace.Direct.Lib.Service_References.SES
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name="Importance", Namespace="http://schemas.datacontract.org/2004/07/Ses.Core.Model")]
    public enum Importance
    {
        [EnumMember]
        None,
        [EnumMember]
        Highest,
        [EnumMember]
        High,
        [EnumMember]
        Normal,
        [EnumMember]
        Low,
        [EnumMember]
        Lowest,
    }
}
