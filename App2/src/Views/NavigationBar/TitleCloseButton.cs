using Xamarin.Forms;

namespace App2.Views.NavigationBar
{
    /// <summary>
    /// The close cross at the left of the navigation bar; the page adds the tap that closes it.
    /// </summary>
    public class TitleCloseButton : ContentView
    {
        public TitleCloseButton()
        {
            Padding = new Thickness(10, 0);
            Content = new Label
            {
                Text = "\uF00D",
                FontFamily = "FASolid",
                FontSize = 20,
                TextColor = (Color)Application.Current.Resources["DarkTextColor"],
                VerticalOptions = LayoutOptions.Center,
            };
            AutomationProperties.SetIsInAccessibleTree(this, true);
            AutomationProperties.SetName(this, "Stäng");
            AutomationProperties.SetHelpText(this, "Knapp");
        }
    }
}
