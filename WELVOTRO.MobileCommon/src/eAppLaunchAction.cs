using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// What a link that opens the app asks for: https://{host}/go/{issue|offer|givenoffer|unit}/{id},
    /// /go/unit?hsaid={unit identifier}, or a page of the web app under /aoweb/.
    /// </summary>
    [DataContract]
    public enum eAppLaunchAction
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        OpenIssue = 1,

        [EnumMember]
        OpenOffer = 2,

        [EnumMember]
        OpenGivenOffer = 3,

        [EnumMember]
        OpenUnit = 4,

        [EnumMember]
        OpenAOWeb = 5,
    }
}
