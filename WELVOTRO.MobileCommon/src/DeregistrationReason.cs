namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Numbered as DeregistrationReasonConstants; 0 means not deregistered.
    /// </summary>
    public enum DeregistrationReason
    {
        Deceased = DeregistrationReasonConstants.Deceased,
        Emigrated = DeregistrationReasonConstants.Emigrated
    }
}
