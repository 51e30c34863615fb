/*
 * Returns the temporary file name for an invitation letter. It has the same shape as
 * GetTemporaryFileNameResponse, with Result preset in the constructor.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetTemporaryInvitationLetterFileNameResponse : Response
    {
        [DataMember]
        public string TempFileName { get; set; }

        public GetTemporaryInvitationLetterFileNameResponse()
        {
            Result = new Result();
        }
    }
}
