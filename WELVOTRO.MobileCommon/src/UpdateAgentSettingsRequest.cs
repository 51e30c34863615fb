/*
 * Agent-selection setting for a personal number.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class UpdateAgentSettingsRequest
    {
        [DataMember]
        public string PersonalNumber { get; set; }

        /// <summary>
        /// This is true only for new instances; DataContractSerializer skips initializers, so a
        /// missing member reads false.
        /// </summary>
        [DataMember]
        public bool ShowAgentSelectAtLogin { get; set; } = true;

    }
}
