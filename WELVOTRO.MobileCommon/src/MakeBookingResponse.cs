using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class MakeBookingResponse : Response
    {
        [DataMember]
        public int IssueID { get; set; }

        /// <summary>
        /// DataContractSerializer skips constructors, so a received response has Result only if the
        /// sender put one.
        /// </summary>
        public MakeBookingResponse()
        {
            Result = new Result();
        }
    }
}
