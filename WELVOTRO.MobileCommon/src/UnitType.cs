/*
 * ID and name of a unit type, with the property names used as wire names.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UnitType
    {
        [DataMember]
        public int UnitTypeID { get; set; }

        [DataMember]
        public string UnitTypeName { get; set; }
    }
}
