/*
 * Binds the page to the view model it is given and, once the markdown view has loaded and
 * MakeAppear has finished, turns on the view model's products flag.
 */
using App2.Helpers;
using App2.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductSelectionPage : ContentPage
    {
        ProductSelectionViewModel _pm { get; set; }

        public ProductSelectionPage(ProductSelectionViewModel pm)
        {
            _pm = pm;
            BindingContext = _pm;
            InitializeComponent();
        }

        async void MarkdownView_MarkdownLoaded(object sender, EventArgs e)
        {
            await markdownView.MakeAppear();
            // Runs only after the awaited MakeAppear call completes, so the products flag changes
            // after the markdown view's appear step.
            _pm.IsProductsVisible = true;
        }
    }
}
