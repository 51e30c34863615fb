/*
 * Code-behind for a page that creates one AuthorViewModel as its binding context and passes that
 * model's two author links to AppHelper.OpenUriSafe when the matching handlers run.
 */
using System;
using App2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorPage : ContentPage
    {
        AuthorViewModel _pm;

        public AuthorPage()
        {
            InitializeComponent();

            _pm = new AuthorViewModel();
            // Bindings and both handlers share this one _pm instance, so the links opened are the
            // ones the page shows.
            BindingContext = _pm;
        }

        void ResponsibleAuthor_Tapped(object sender, EventArgs e)
        {
            AppHelper.OpenUriSafe(_pm.ResponsibleAuthorHyperLink);
        }

        void PhysicalAuthor_Tapped(object sender, EventArgs e)
        {
            AppHelper.OpenUriSafe(_pm.PhysicalAuthorHyperLink);
        }
    }
}
