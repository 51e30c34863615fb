using Xamarin.Forms;

namespace App2.Views
{
    /// <summary>
    /// The rounded card placed in a ShadowContainer, which draws the shadow; the frame itself has
    /// none and clips its content to the rounded corners.
    /// </summary>
    public class ShadowFrame : Frame
    {
        public ShadowFrame()
        {
            HasShadow = false;
            CornerRadius = 10;
            Padding = 0;
            BorderColor = Color.Transparent;
            IsClippedToBounds = true;
        }
    }
}
