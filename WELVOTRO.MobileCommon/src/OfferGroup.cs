using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class OfferGroup
    {
        /// <summary>
        /// Both lists arrive null rather than empty when left out of the message.
        /// </summary>
        [DataMember]
        public List<Setting> SettingList { get; set; }

        [DataMember]
        public List<int> OfferCollectionIDList { get; set; }

        [DataMember]
        public string ShortDescription { get; set; }

        [DataMember]
        public string LongDescription { get; set; }
    }
}
