using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SaveInformationResponse : Response
    {
        [DataMember]
        public int? IssueID { get; set; }

        [DataMember]
        public int? IssueItemID { get; set; }

        /// <summary>
        /// DataContractSerializer skips this constructor, so Result is only what the sender put.
        /// </summary>
        public SaveInformationResponse()
        {
            Result = new Result();
        }
    }
}
