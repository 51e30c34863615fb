/*
 * Data contract carrying a product's contract text, with its header, description and hash, tied to
 * a product ID.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon.Contract
{
    [DataContract]
    public class ProductContract
    {
        /// <summary>
        /// The wire names are _1 to _5, so renaming a property leaves the serialized format
        /// unchanged.
        /// </summary>
        [DataMember(Name = "_1")]
        public string Header { get; set; }

        [DataMember(Name = "_2")]
        public string Description { get; set; }

        [DataMember(Name = "_3")]
        public int ProductID { get; set; }

        [DataMember(Name = "_4")]
        public string ContractText { get; set; }

        [DataMember(Name = "_5")]
        public string Hash { get; set; }

    }
}
