using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class ResidentProfileRelation
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// An AgentType value; 1 is a child in the resident's care.
        /// </summary>
        [DataMember]
        public int AgentType { get; set; }
    }
}
