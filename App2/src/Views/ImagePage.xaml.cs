/*
 * A full-screen page that shows a given image source and has a close control that dismisses the
 * modal only once.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePage : ContentPage
    {
        bool isClosing = false;

        public ImagePage(ImageSource imageSource)
        {
            InitializeComponent();
            image.Source = imageSource;
        }

        private async void Close_Tapped(object sender, EventArgs e)
        {
            if (isClosing) return;
            // Set before the await, so a second tap during the pop returns early instead of
            // popping twice; the flag is never reset because the page is being removed.
            isClosing = true;
            await Navigation.PopModalAsync();
        }
    }
}
