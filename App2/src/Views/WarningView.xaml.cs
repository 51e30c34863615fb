using System;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    /// <summary>
    /// A system message shown on the login page; a long text scrolls within the height it is given.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarningView : ContentView
    {
        public WarningView()
        {
            InitializeComponent();
        }

        public async Task Load(SystemMessage systemMessage, double maxHeight)
        {
            titleLabel.Text = systemMessage.SystemMessageTitle;
            titleLabel.IsVisible = !string.IsNullOrWhiteSpace(systemMessage.SystemMessageTitle);
            textLabel.Text = systemMessage.SystemMessageText;

            // Frame padding and the page margins on both sides are taken off the screen width.
            var width = App.Current.ScreenWidth - 2 * (15 + (double)Application.Current.Resources["HomePagePadding"]);
            var contentHeight = content.Measure(width, double.PositiveInfinity).Request.Height;
            scrollView.HeightRequest = Math.Min(contentHeight, maxHeight);

            await frame.FadeTo(1, 250);
        }
    }
}
