namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Result codes; they travel as their names in Result.ResultCode.
    /// </summary>
    public enum ResultCode
    {
        /// <summary>
        /// OK is 0, the default of any unset ResultCode field; a renamed member no longer matches
        /// the name sent.
        /// </summary>
        OK,
        OKWithWarning,
        NotLoggedIn,
        NotAuthenticated,
        BlockingMessage,
        LogicalError,
        ServerInternalError,
        NetworkConnectionError,
        GivenOfferNotPossible,
        ResidentAlreadyInDropInQueue,
        ResultCodeBookingAlreadySaved,
        ResultCodeEPOrderAlreadySaved,
        ResultCodeFormAnswerAlreadySaved,
        ResultCodeResidentNotInSPAR,
        ConversationIsClosed
    }
}
