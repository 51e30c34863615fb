using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Outcome of a call: a ResultCode name as a string and a text for the user or the log.
    /// </summary>
    [DataContract]
    public class Result
    {
        [DataMember]
        public string ResultCode { get; set; }

        [DataMember]
        public string ResultText { get; set; }

        public Result()
        {
            ResultCode = MobileCommon.ResultCode.OK.ToString();
        }
    }
}
