/*
 * The two option kinds, call and put, serializable by data contract.
 */
using System.Runtime.Serialization;

namespace RealOptionsTool.Model
{
    [DataContract]
    public enum OptionTypes
    {
        [EnumMember]
        Call,
        [EnumMember]
        Put
    };
}
