/*
 * ID and name pair for a term, with the property names used as wire names.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class Term
    {
        [DataMember]
        public int TermID { get; set; }

        [DataMember]
        public string TermName { get; set; }
    }

}
