/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestGUI : ContentPage
    {
        public TestGUI()
        {
            // Builds the XAML-defined content before the page is shown.
            InitializeComponent();
        }

    }
}
