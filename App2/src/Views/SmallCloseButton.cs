namespace App2.Views
{
    /// <summary>
    /// The round close button drawn at the small size its users give it, e.g. on a chat attachment.
    /// </summary>
    public class SmallCloseButton : CloseButton
    {
    }
}
