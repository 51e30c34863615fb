/*
 * Defines two decorative right-arrow images that differ only in their grey or white image file.
 * Both are sized as a square of App.Current.RightArrowSize and keep their aspect ratio.
 */
using Xamarin.Forms;

namespace App2.Views
{
    public class RightArrowImage : Image
    {
        public RightArrowImage()
        {
            Source = "right_grey.png";
            HeightRequest = App.Current.RightArrowSize;
            WidthRequest = App.Current.RightArrowSize;
            Aspect = Aspect.AspectFit;
            MinimumWidthRequest = 200;

            // Only the grey arrow is removed from the accessibility tree, so screen readers skip
            // it.
            AutomationProperties.SetIsInAccessibleTree(this, false);
        }
    }

    public class RightArrowImageWhite : Image
    {
        public RightArrowImageWhite()
        {
            Source = "right_white.png";
            HeightRequest = App.Current.RightArrowSize;
            WidthRequest = App.Current.RightArrowSize;
            Aspect = Aspect.AspectFit;
            MinimumWidthRequest = 200;
        }
    }
}
