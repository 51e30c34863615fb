/*
 * Describes a unit: its identity, address, coordinates, contact details, image and validity, its
 * linked product and unit type IDs, and flags for conversation, external activity and payment with
 * check-in. The members are keyed _1 to _19, so the property names can change but the keys cannot.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class Unit
    {

        [DataMember(Name = "_1")]
        public int UnitID { get; set; }

        [DataMember(Name = "_2")]
        public string UnitIdentifier { get; set; }

        [DataMember(Name = "_3")]
        public string UnitName { get; set; }

        [DataMember(Name = "_4")]
        public string CountyCode { get; set; }

        [DataMember(Name = "_5")]
        public string VisitAddress { get; set; }

        [DataMember(Name = "_6")]
        public string PostalCode { get; set; }

        [DataMember(Name = "_7")]
        public string PostalCity { get; set; }

        [DataMember(Name = "_8")]
        public string Description { get; set; }

        /// <summary>
        /// Both coordinates stay strings, so readers convert them to numbers themselves.
        /// </summary>
        [DataMember(Name = "_9")]
        public string Longitude { get; set; }

        [DataMember(Name = "_10")]
        public string Latitude { get; set; }

        [DataMember(Name = "_11")]
        public string UnitHyperLink { get; set; }

        /// <summary>
        /// This is the only nullable date here; it is null when not sent.
        /// </summary>
        [DataMember(Name = "_12")]
        public DateTime? ValidUntil { get; set; }

        [DataMember(Name = "_13")]
        public string ContactPhoneNumber { get; set; }

        [DataMember(Name = "_14")]
        public string BackgroundImage { get; set; }

        /// <summary>
        /// Both ID lists are null, not empty, when their key is missing.
        /// </summary>
        [DataMember(Name = "_15")]
        public List<int> ProductIDList { get; set; }

        [DataMember(Name = "_16")]
        public bool UseConversation { get; set; }

        [DataMember(Name = "_17")]
        public bool IsActiveInExternalSystem { get; set; }

        [DataMember(Name = "_18")]
        public bool PaymentAndCheckInIsPossible { get; set; }

        [DataMember(Name = "_19")]
        public List<int> UnitTypeIDList { get; set; }

    }

}
