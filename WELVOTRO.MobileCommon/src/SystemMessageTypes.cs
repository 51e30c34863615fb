namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Values of SystemMessage.SystemMessageType.
    /// </summary>
    public enum SystemMessageTypes
    {
        Information = 1
    }
}
