/*
 * Returns one OpenTokenLoginCriteria object. The constructor creates Result but leaves the
 * criteria null until they are assigned or deserialized.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetOpenTokenLoginCriteriaResponse : Response
    {
        [DataMember]
        public OpenTokenLoginCriteria OpenTokenLoginCriteria { get; set; }

        public GetOpenTokenLoginCriteriaResponse()
        {
            Result = new Result();
        }
    }
}
