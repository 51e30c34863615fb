using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Base of every response; callers read Result for the outcome.
    /// </summary>
    [DataContract]
    public class Response
    {
        [DataMember]
        public Result Result { get; set; }

        public Response()
        {
            Result = new Result();
        }
    }
}
