/*
 * Response to a file upload that carries the new file's GUID; its constructor starts each instance
 * with a Result.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class AddFileResponse : Response
    {
        [DataMember]
        public string FileGUID { get; set; }

        public AddFileResponse()
        {
            Result = new Result();
        }
    }
}
