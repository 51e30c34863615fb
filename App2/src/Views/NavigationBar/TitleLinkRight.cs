using Xamarin.Forms;

namespace App2.Views.NavigationBar
{
    /// <summary>
    /// A text link at the right of the navigation bar; the page adds its tap.
    /// </summary>
    public class TitleLinkRight : Label
    {
        public TitleLinkRight()
        {
            Padding = new Thickness(10, 0);
            VerticalOptions = LayoutOptions.Center;
            TextColor = (Color)Application.Current.Resources["LinkTextColor"];
        }
    }
}
