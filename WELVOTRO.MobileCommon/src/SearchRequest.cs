/*
 * Request holding the free text to search for.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SearchRequest
    {
        [DataMember]
        public string SearchText { get; set; }
    }
}
