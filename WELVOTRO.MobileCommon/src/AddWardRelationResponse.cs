/*
 * Response to adding a ward relation that carries a list of resident relations; its constructor
 * starts each instance with a Result.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class AddWardRelationResponse : Response
    {
        [DataMember]
        public List<ResidentProfileRelation> ResidentProfileRelationList { get; set; }

        public AddWardRelationResponse()
        {
            Result = new Result();
        }
    }
}
