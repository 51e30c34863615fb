/*
 * Stretches a bar over the safe top area of an AbsoluteLayout, with its height set to the padding.
 * The bar is hidden when there is no padding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopFadeBar : ContentView
    {
        public TopFadeBar()
        {
            InitializeComponent();

            if (App.Current.SafeTopPadding == 0)
            {
                IsVisible = false;
                return;
            }

            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0, 0, 1, App.Current.SafeTopPadding));
        }
    }
}
