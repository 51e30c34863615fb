namespace App2
{
    /// <summary>
    /// Colours the status bar for a mode; the colours are hex strings from the app resources.
    /// </summary>
    public interface IStatusBarStyleManager
    {
        void SetMode(StatusBarMode statusBarMode, string defaultColorHex, string agentColorHex, string videoColorHex);
    }
}
