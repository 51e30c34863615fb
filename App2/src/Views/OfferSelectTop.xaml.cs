/*
 * Fills a booking summary header from a BookingManager and reveals its sections cumulatively by
 * level: level 1 shows the unit, level 2 adds time and resource, and level 3 adds booking details.
 * Each section's data is read only when that section is visible.
 */
using System.Linq;
using App2.Managers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using _WELVOTRO.MobileCommon;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfferSelectTop : ContentView
    {
        public OfferSelectTop()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A lvl of 0 or less hides everything but the offer banner, while lvl 2 shows the unit and
        /// time sections but not the booking details.
        /// </summary>
        public void Init(BookingManager bookingManager, int lvl)
        {
            offerbannersmall.Init(bookingManager.OfferMiniViewModel, true, false, true);
            allContainer.IsVisible = lvl >= 1;
            unitView.IsVisible = lvl >= 1;
            timeContainer.IsVisible = lvl >= 2;
            bookingdetailsview.IsVisible = lvl >= 3;

            // The visibility flags set above act as gates, so booking data is read only for the
            // sections shown.
            if (unitView.IsVisible)
            {
                unitView.Init(bookingManager.BookingInfo.UnitID);
            }

            if (timeContainer.IsVisible)
            {
                labelTime.Text = AppHelper.FormatDateTimeBooking(bookingManager.BookingInfo.StartTime);
                // Finds the selected slot's product in the settings list to pick the virtual
                // label; if IDs repeat, the first match is used.
                var productBooking = App.Current.Settings.ProductBookingList.Where(m => m.ProductID == bookingManager.SelectedTimeSlot.ProductID).FirstOrDefault();
                if (productBooking != null)
                {
                    labelIsVirtual.Text = productBooking.IsVirtual ? AppHelper.BookingIsVirtual : AppHelper.BookingIsNotVirtual;
                    iconIsVirtual.Text = AppHelper.GetIconLabel(productBooking.IsVirtual);
                }
                else
                {
                    // When no product matches, a placeholder label and a question-mark icon are
                    // shown instead.
                    labelIsVirtual.Text = $"Tidstyp saknas";
                    iconIsVirtual.Text = "?";
                }
                labelResource.Text = bookingManager.SelectedTimeSlot.SourceResourceName;
            }

            if (bookingdetailsview.IsVisible)
            {
                headerlabel.Text = bookingManager.BookingInfo.Header;
                descriptionlabel.Text = bookingManager.BookingInfo.PatientReason;
                // The phone number comes from the resident profile, not from the booking.
                phonelabel.Text = App.Current.ResidentProfile.PhoneNumber;
            }
        }

        public void MakeBottomLarger()
        {
            // Padding is a Thickness struct, so it is copied, changed and reassigned, which keeps
            // the other three sides as they were.
            var padding = allContainer.Padding;
            padding.Bottom = 20;
            allContainer.Padding = padding;
        }
    }
}
