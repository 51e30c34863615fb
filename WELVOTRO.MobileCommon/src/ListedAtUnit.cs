using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class ListedAtUnit
    {
        [DataMember]
        public int? UnitID { get; set; }

        [DataMember]
        public string UnitName { get; set; }

        /// <summary>
        /// HasError arrives false when the sender leaves it out.
        /// </summary>
        [DataMember]
        public bool HasError { get; set; }
    }
}
