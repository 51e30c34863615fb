/*
 * Returns a Form together with a Result set in the constructor, and Form stays null unless it is
 * assigned.
 */
using _WELVOTRO.MobileCommon.Forms;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetFormResponse : Response
    {
        [DataMember]
        public Form Form { get; set; }

        public GetFormResponse()
        {
            Result = new Result();
        }
    }
}
