/*
 * Fills a small offer banner from an offer view model: it shows or hides the name and description
 * labels, then picks a background image and optionally grays it. The constructor only loads the
 * layout, and Init supplies the content.
 */
using App2.ViewModels;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class OfferBannerSmall : ContentView {
        public OfferBannerSmall () {
            InitializeComponent ();
        }

        public void Init (OfferMiniViewModel offerMiniViewModel, bool voiceOverActive, bool grayImage = false, bool showOfferTexts = true) {
            if (showOfferTexts && offerMiniViewModel != null) {
                //set text
                box1label.Text = offerMiniViewModel.OfferName;
                // With no short description, the name label moves down 20 units and the
                // description label is hidden.
                if (string.IsNullOrWhiteSpace (offerMiniViewModel.ShortDescription)) {
                    box1label.Margin = new Thickness (box1label.Margin.Left, box1label.Margin.Top + 20, box1label.Margin.Right, box1label.Margin.Bottom);
                    box1labeldesc.IsVisible = false;
                } else {
                    box1labeldesc.Text = offerMiniViewModel.ShortDescription;
                }
                // Labels enter the accessibility tree only when voiceOverActive is true.
                AutomationProperties.SetIsInAccessibleTree (box1label, voiceOverActive);
                AutomationProperties.SetIsInAccessibleTree (box1labeldesc, voiceOverActive);
            } else {
                // A null view model also lands here, so the banner shows only its image with extra
                // padding.
                box1label.IsVisible = false;
                box1labeldesc.IsVisible = false;
                labelContainer.Padding = 50;
            }
            //set image
            var usedImage = offerMiniViewModel?.BackgroundImage;
            // Image falls back in order: the offer's own image, then the DEFAULTOFFERIMAGESOURCE
            // setting, then undefined.jpg, so Source is never blank.
            if (string.IsNullOrWhiteSpace (usedImage))
                usedImage = AppHelper.ValueForKey (App.Current.Settings.SettingList, "DEFAULTOFFERIMAGESOURCE", "");
            if (string.IsNullOrWhiteSpace (usedImage))
                usedImage = "undefined.jpg";
            offerimage.Source = usedImage;
            offerimage.LoadingPlaceholder = usedImage;

            if (grayImage) {
                var grayTransformation = new GrayscaleTransformation ();
                // Assigning a new list replaces any existing transformations rather than adding to
                // them.
                offerimage.Transformations = (new List<ITransformation>() { grayTransformation });
            }
        }
    }
}
