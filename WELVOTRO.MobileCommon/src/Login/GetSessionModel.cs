/*
 * Plain classes shaped like the JSON of a get-session reply, with one tree for the BankID variant
 * and one for the Freja variant. Each root holds a session ID, a username, user attributes and an
 * ErrorObject. The BankID root adds a nested object with a code, a status message, a QR code and
 * an auto-start token. The Freja root adds a status object with a code and a message. No name
 * attributes are given, so the lowercase property names are the JSON keys.
 */
using System;
using System.Runtime.CompilerServices;

namespace _WELVOTRO.MobileCommon.Login
{
    /// <summary>
    /// Declared here so that [Preserve(AllMembers = true)] compiles without a platform reference.
    /// Linkers that look up an attribute by the name PreserveAttribute keep the members of the
    /// types it marks.
    /// </summary>
    public sealed class PreserveAttribute : Attribute
    {
        /// <summary>
        /// When true, every member of the marked type is kept, not only the type itself.
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }

    /// <summary>
    /// The whole type is kept because its setters are reached only by reflection during JSON
    /// binding.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class GetSessionResponseBankID
    {
        public GetSessionGrandidObject grandidObject { get; set; }
        public string sessionId { get; set; }
        public string username { get; set; }
        /// <summary>
        /// Holds the personal number, the names, the IP address, notBefore and notAfter as unparsed
        /// strings, and the signature and OCSP data.
        /// </summary>
        public GetSessionUserAttributesBankID userAttributes { get; set; }
        public ErrorObject errorObject { get; set; }
    }

    [Preserve (AllMembers = true)]
    public class GetSessionGrandidObject
    {
        public string code { get; set; }
        /// <summary>
        /// Carries the status and hint code pair; the error member beside it is a separate
        /// ErrorObject.
        /// </summary>
        public GetSessionMessage message { get; set; }
        public string QRCode { get; set; }
        public string autoStartToken { get; set; }
        public ErrorObject errorObject { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class GetSessionMessage
    {
        public string status { get; set; }
        public string hintCode { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class GetSessionUserAttributesBankID
    {
        public string personalNumber { get; set; }
        public string name { get; set; }
        public string givenname { get; set; }
        public string surname { get; set; }
        public string ipAddress { get; set; }
        public string notBefore { get; set; }
        public string notAfter { get; set; }
        public string signature { get; set; }
        public string ocspResponse { get; set; }
    }


    [Preserve(AllMembers = true)]
    public class GetSessionResponseFreja
    {
        public string sessionId { get; set; }
        public string username { get; set; }
        /// <summary>
        /// Holds the status, the sign and auth references, the signature data, a long timestamp,
        /// the minimum registration level and the requested attributes.
        /// </summary>
        public GetSessionUserAttributesFreja userAttributes { get; set; }
        public ErrorObject errorObject { get; set; }
        public StatusObjectFreja statusObject { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class GetSessionUserAttributesFreja
    {
        public string status { get; set; }
        public string userInfoType { get; set; }
        public string signRef { get; set; }
        public SignatureDataFreja signatureData { get; set; }
        /// <summary>
        /// Declared as long, so values beyond the int range still bind.
        /// </summary>
        public long timestamp { get; set; }
        public string minRegistrationLevel { get; set; }
        /// <summary>
        /// Nests the basic name info and the ssn object with its country.
        /// </summary>
        public RequestedUserAttributesFreja requestedAttributes { get; set; }
        public string authRef { get; set; }
    }

    public class SignatureDataFreja
    {
        public string userSignature { get; set; }
        public string certificateStatus { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class RequestedUserAttributesFreja
    {
        public BasicUserInfoFreja basicUserInfo { get; set; }
        public SsnFreja ssn { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class BasicUserInfoFreja
    {
        public string name { get; set; }
        public string surname { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class SsnFreja
    {
        public string ssn { get; set; }
        public string country { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class StatusObjectFreja
    {
        public string code { get; set; }
        public string message { get; set; }
    }
}
