using Xamarin.Forms;

namespace App2.Views
{
    /// <summary>
    /// Shows a video stream; StreamContainer holds the platform view the stream draws into (the
    /// renderer creates it when none is given).
    /// </summary>
    public class VideoStreamView : View
    {
        public object StreamContainer { get; set; }
    }
}
