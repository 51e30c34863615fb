using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Who wrote a chat message.
    /// </summary>
    [DataContract]
    public class CreatedByInfo
    {
        /// <summary>
        /// Values of CreatedByInfoRole, numbered as eCreatedByInfoRole: the resident, another
        /// resident, the unit's staff.
        /// </summary>
        public enum RoleType
        {
            User = 1,
            Customer = 2,
            Association = 3
        }

        [DataMember]
        public int CreatedByInfoRole { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }
    }
}
