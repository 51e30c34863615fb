using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SaveFormAnswerResponse : Response
    {
        [DataMember]
        public int IssueID { get; set; }

        /// <summary>
        /// Not run on deserialization, so Result there comes only from the message.
        /// </summary>
        public SaveFormAnswerResponse()
        {
            Result = new Result();
        }
    }
}
