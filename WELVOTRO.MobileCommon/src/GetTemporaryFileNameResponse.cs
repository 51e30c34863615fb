/*
 * Returns the temporary file name as a string, with a Result created by the constructor.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetTemporaryFileNameResponse : Response
    {
        [DataMember]
        public string TempFileName { get; set; }

        public GetTemporaryFileNameResponse()
        {
            Result = new Result();
        }
    }
}
