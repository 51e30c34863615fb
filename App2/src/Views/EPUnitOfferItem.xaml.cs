/*
 * Shows one unit offer as a selectable, radio-button-like card. The offer constructor fills the
 * labels, builds an info line from the offer's usage counters, and marks offers not visible for
 * the patient as inactive. SetStyle then picks one of three looks: inactive, selected or
 * unselected. A tap on an active card selects it and raises OnClicked. Nothing here clears the
 * selection, so another card can only be unselected through the IsToggled setter.
 */
using _WELVOTRO.MobileCommon;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EPUnitOfferItem : ContentView
    {
        public int UnitOfferID { get; set; }
        /// <summary>
        /// Setting this directly does not restyle; the look only changes when SetStyle runs from
        /// the constructor or the IsToggled setter.
        /// </summary>
        public bool IsActive { get; set; }


        private bool isToggled = false;


        /// <summary>
        /// Starts with a no-op handler so the Invoke in the tap handler works even with no
        /// subscribers.
        /// </summary>
        public event EventHandler OnClicked = new EventHandler((a, b) => { return; });

       

        /// <summary>
        /// Leaves IsActive false, so taps are ignored until it is set.
        /// </summary>
        public EPUnitOfferItem()
        {
            InitializeComponent();
        }


        public EPUnitOfferItem(EPUnitOffer unitOffer)
        {
            InitializeComponent();
            labelUnitName.Text = unitOffer.OwnerUnitName;

            UnitOfferID = unitOffer.UnitOfferID;
            
            string infoText = "";
            
            if(unitOffer.OfferCanBeUsedNumberOfTimes !=0 )
            {
                // Shows remaining uses; for example, 5 allowed with 2 used gives 3.
                infoText += string.Format("Kan användas {0} gång(er) till. ", unitOffer.OfferCanBeUsedNumberOfTimes-unitOffer.UsedOffersCount);
            }

            if(unitOffer.OfferRepeatableAfterNumberOfDays!=0)
            {
                infoText += string.Format("Kan upprepas efter {0} dagar. ", unitOffer.OfferRepeatableAfterNumberOfDays);
            }

            if(unitOffer.UsedOfferLatest.HasValue)
            {
                // A count of 1 gives the singular form, and 2 or more adds the plural "er".
                string ending = unitOffer.UsedOffersCount > 1 ? "er" : "";
                string date = unitOffer.UsedOfferLatest.GetValueOrDefault().ToString("yyyy-MM-dd");
                infoText += string.Format("Du har använt detta erbjudande {0} gång{1} tidigare, senast {2}. ", unitOffer.UsedOffersCount, ending, date);
            }

            labelInfo.Text = infoText;
            // Hides the label rather than leaving an empty line when no counter applied.
            if (string.IsNullOrWhiteSpace(infoText))
            {
                labelInfo.IsVisible = false;
            }

            IsActive = unitOffer.VisibleForPatient;
            if(!IsActive)
            {
                errorLabel.Text = "Ej beställningsbar";
                errorContainer.IsVisible = true;
            }

            AutomationProperties.SetIsInAccessibleTree(button, true);
            // Trim drops the leading space when errorLabel has no text, which is the case for
            // active offers.
            AutomationProperties.SetName(button, (errorLabel.Text + " " + labelUnitName.Text + ", " + labelInfo.Text).Trim());

            SetStyle();
        }


        private void SetStyle()
        {
            // Inactive takes priority, so a toggled inactive card still looks inactive.
            if (!IsActive)
            {
                AutomationProperties.SetHelpText(button, "Inaktiv radioknapp");
                FrameExtContainer.BackgroundColor = Color.White;
                FrameExtContainer.Padding = new Thickness(2);
                FrameIntContainer.Padding = new Thickness(6);
                FrameIntContainer.BackgroundColor = (Color)Application.Current.Resources["MediumBackgroundColor"];
                FrameIntContainer.BorderColor = (Color)Application.Current.Resources["InputBorderColor"];                
                return;
            }

            if (isToggled)
            {                
                AutomationProperties.SetHelpText(button, "Vald radioknapp");
                FrameExtContainer.BackgroundColor = (Color)Application.Current.Resources["Primary"];
                // Outer plus inner padding stays 8 in every state (3+5 versus 2+6), so selection
                // thickens the border without shifting the content.
                FrameExtContainer.Padding = new Thickness(3);
                FrameIntContainer.Padding = new Thickness(5);
                FrameIntContainer.BackgroundColor = Color.White;
                FrameIntContainer.BorderColor = Color.Transparent;
            }
            else
            {
                AutomationProperties.SetHelpText(button, "Radioknapp");
                FrameExtContainer.BackgroundColor = Color.White;
                FrameExtContainer.Padding = new Thickness(2);
                FrameIntContainer.Padding = new Thickness(6);
                FrameIntContainer.BackgroundColor = Color.White;
                FrameIntContainer.BorderColor = (Color)Application.Current.Resources["InputBorderColor"];
            }
        }

        public bool IsToggled
        {
            get { return isToggled; }
            set
            {
                isToggled = value;
                SetStyle();
            }
        }



        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!IsActive)
                return;

            // Goes through the property so the selected style is applied before subscribers are
            // notified.
            IsToggled = true;
            OnClicked.Invoke(this, e);
        }
    }
}
