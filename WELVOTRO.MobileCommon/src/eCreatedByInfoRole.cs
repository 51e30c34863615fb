/*
 * Creator roles where zero is Unknown, so an unset value reads as Unknown.
 */
namespace _WELVOTRO.MobileCommon
{
    public enum eCreatedByInfoRole
    {
        Unknown = 0,
        Me = 1,
        OtherResident = 2,
        HCProfessional = 3
    }
}
