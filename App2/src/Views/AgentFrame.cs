using Xamarin.Forms;

namespace App2.Views
{
    /// <summary>
    /// Shown at the top of a page while the resident acts for a ward, naming the ward; hidden
    /// otherwise. It keeps the page's binding context, so pages may add triggers to it.
    /// </summary>
    public class AgentFrame : Frame
    {
        public AgentFrame()
        {
            var sessionViewModel = App.Current.SessionViewModel;
            HasShadow = false;
            CornerRadius = 10;
            Padding = new Thickness(10);
            BackgroundColor = (Color)Application.Current.Resources["Agent"];
            IsVisible = sessionViewModel.AgentStateIsActive;
            Content = new Label
            {
                Text = sessionViewModel.UserBarVoiceOverText,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
        }
    }
}
