using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Asks for the form of a product, to be answered as a new pathway step.
    /// </summary>
    [DataContract]
    public class GetFormRequest
    {
        [DataMember]
        public int ProductID { get; set; }

        [DataMember]
        public string PersonalNumber { get; set; }
    }
}
