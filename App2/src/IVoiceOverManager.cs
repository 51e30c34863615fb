namespace App2
{
    /// <summary>
    /// Whether the phone's screen reader is on.
    /// </summary>
    public interface IVoiceOverManager
    {
        bool IsVoiceOverEnabled();
    }
}
