namespace App2
{
    /// <summary>
    /// The height of the phone's status bar in pixels.
    /// </summary>
    public interface IStatusBar
    {
        int GetHeight();
    }
}
