using Xamarin.Forms;

namespace App2.Views.NavigationBar
{
    /// <summary>
    /// The "Avbryt" link at the left of the navigation bar; the page adds the tap that cancels.
    /// </summary>
    public class TitleCancelButton : Label
    {
        public TitleCancelButton()
        {
            Text = "Avbryt";
            Padding = new Thickness(10, 0);
            VerticalOptions = LayoutOptions.Center;
            TextColor = (Color)Application.Current.Resources["LinkTextColor"];
            AutomationProperties.SetHelpText(this, "Knapp");
        }
    }
}
