using Xamarin.Forms.Xaml;

namespace App2.Views
{
    /// <summary>
    /// The last tab: the shown resident's profile as the session view model gives it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : CustomContentPage
    {
        public ProfilePage()
        {
            InitializeComponent();
            BindingContext = App.Current.SessionViewModel;
        }
    }
}
