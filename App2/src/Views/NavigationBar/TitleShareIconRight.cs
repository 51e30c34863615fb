using Xamarin.Forms;

namespace App2.Views.NavigationBar
{
    /// <summary>
    /// The share icon at the right of the navigation bar.
    /// </summary>
    public class TitleShareIconRight : Button
    {
        public TitleShareIconRight()
        {
            Text = "\uF1E0";
            FontFamily = "FASolid";
            BackgroundColor = Color.Transparent;
            TextColor = (Color)Application.Current.Resources["Primary"];
            AutomationProperties.SetName(this, "Dela");
        }
    }
}
