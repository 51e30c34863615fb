/*
 * Card is zero, so a default value reads as Card, not Unknown.
 */
namespace _WELVOTRO.MobileCommon
{
    public enum eFeePaymentMethod
    {
        Card = 0,
        Swish = 1,
        Unknown = 2,
    }
}
