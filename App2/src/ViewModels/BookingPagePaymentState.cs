namespace App2.ViewModels
{
    /// <summary>
    /// What the payment row of the booking page shows.
    /// </summary>
    public enum BookingPagePaymentState
    {
        FetchingPaymentInfo,
        FetchingPaymentInfoError,
        FeeInfo,
        ReceiptInfo,
        CheckInNotAllowed,
    }
}
