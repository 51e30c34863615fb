/*
 * Fills an offer banner from a view model after construction: it shows the name and description or
 * hides the label area, and sizes the image to screen width / 2.5, plus the safe top padding on
 * the first page. It then picks a background image through a fallback chain and can gray it out.
 */
using System;
using System.Collections.Generic;
using App2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferBanner : ContentView
    {
        public OfferBanner()
        {
            InitializeComponent();
        }
        
        public void Init(OfferMiniViewModel offerMiniViewModel, bool grayImage=false,bool showOfferTexts=true, bool firstPage=false)
        {
            // For example, a screen width of 400 gives a height of 160.
            var height = App.Current.ScreenWidth/2.5;
            // With a null model, the texts are hidden while the image still falls back to a
            // default.
            if (showOfferTexts && offerMiniViewModel != null)
            {
                box1label.Text = offerMiniViewModel.OfferName;
                if (String.IsNullOrWhiteSpace(offerMiniViewModel.ShortDescription))
                    box1labeldesc.IsVisible = false;
                else
                    box1labeldesc.Text = offerMiniViewModel.ShortDescription;
            }
            else
                labelContainer.IsVisible = false;
            
            if (firstPage)
                height += App.Current.SafeTopPadding;
            
            offerimage.HeightRequest = height;
            

            // The image comes from the model first, then the DEFAULTOFFERIMAGESOURCE setting, then
            // "undefined.jpg".
            var bgimage = offerMiniViewModel?.BackgroundImage;
            if (String.IsNullOrWhiteSpace(bgimage))
                bgimage = AppHelper.ValueForKey(App.Current.Settings.SettingList, "DEFAULTOFFERIMAGESOURCE", "");
            if (String.IsNullOrWhiteSpace(bgimage))
                bgimage = "undefined.jpg";

            offerimage.Source = bgimage;

            if (grayImage)
            {
                var transformation = new FFImageLoading.Transformations.GrayscaleTransformation();
                // Replaces any existing transformations with the grayscale one alone.
                offerimage.Transformations = new List<FFImageLoading.Work.ITransformation>() { transformation };
            }

        }
    }
}
