/*
 * A fixed 24 by 24 image showing info.png, scaled to fit without cropping.
 */
using Xamarin.Forms;

namespace App2.Views
{
    public class InfoImage : Image
    {
        public InfoImage() : base()
        {
            Source = "info.png";
            HeightRequest = 24;
            WidthRequest = 24;
            Aspect = Aspect.AspectFit;
            MinimumWidthRequest = 200;
        }
    }
}
