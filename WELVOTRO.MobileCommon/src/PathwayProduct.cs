using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class PathwayProduct
    {
        [DataMember]
        public int ProductID { get; set; }

        [DataMember]
        public int ProductType { get; set; }

        [DataMember]
        public string ProductName { get; set; }

        [DataMember]
        public string ProductDescription { get; set; }

        [DataMember]
        public bool UseUnitIDList { get; set; }

        /// <summary>
        /// Arrives null when not sent, whatever UseUnitIDList says; nothing here ties the two
        /// together.
        /// </summary>
        [DataMember]
        public List<int> UnitIDList { get; set; }
    }
}
