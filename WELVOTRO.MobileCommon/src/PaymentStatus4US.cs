namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Payment.PaymentStatus values for a payment that did not go through.
    /// </summary>
    public enum PaymentStatus4US
    {
        Failed = 4,
        Canceled = 5,
        Aborted = 6
    }
}
