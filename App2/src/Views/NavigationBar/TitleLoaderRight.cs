using Xamarin.Forms;

namespace App2.Views.NavigationBar
{
    /// <summary>
    /// The spinner that takes the share icon's place at the right of the navigation bar while busy.
    /// </summary>
    public class TitleLoaderRight : ActivityIndicator
    {
        public TitleLoaderRight()
        {
            HeightRequest = 24;
            WidthRequest = 44;
            Color = (Color)Application.Current.Resources["MediumTextColor"];
        }
    }
}
