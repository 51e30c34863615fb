/*
 * Holds a participant's name and moderator details. VideoConnectionEventArgs fills it by
 * deserializing the connection's JSON data string.
 */
using System.Runtime.Serialization;

namespace App2
{
    [DataContract]
    public class OpenTokenConnectionData
    {
        [DataMember]
        public string FirstName { get; private set; }

        [DataMember]
        public string LastName { get; private set; }

        [DataMember]
        public bool IsModerator { get; set; }

        [DataMember]
        public string ModeratorTitle { get; set; }
    }
}
