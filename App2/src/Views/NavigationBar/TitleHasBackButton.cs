using Xamarin.Forms;

namespace App2.Views.NavigationBar
{
    /// <summary>
    /// Keeps the room of the navigation page's own back arrow, so the title stays where it would be.
    /// </summary>
    public class TitleHasBackButton : ContentView
    {
        public TitleHasBackButton()
        {
            WidthRequest = 40;
            InputTransparent = true;
        }
    }
}
