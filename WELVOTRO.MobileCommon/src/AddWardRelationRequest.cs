/*
 * Request body that names, by personal number, the ward to add as a relation.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class AddWardRelationRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
