/*
 * A booking-creation step page where the user edits a header and a description held in the
 * BookingInfo of the BookingManager passed in. The constructor loads both fields from BookingInfo,
 * attaches the handlers, and runs each text-changed handler once so the length limits, counter and
 * placeholder match the loaded text. Edits are written back to BookingInfo when the back button is
 * pressed and when Next passes validation. After saving, Next opens the confirmation page with the
 * same manager.
 */
using App2.Managers;
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Entry = Xamarin.Forms.Entry;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingCreateDetailsPage : ContentPage
    {
        /// <summary>
        /// Set only by the constructor that takes a manager; the parameterless constructor leaves
        /// it null.
        /// </summary>
        BookingManager bookingManager;

        protected override bool OnBackButtonPressed()
        {
            // Saves unvalidated edits so they reappear when this step is opened again.
            bookingManager.BookingInfo.Header = header.Text;
            bookingManager.BookingInfo.PatientReason = description.Text;

            return base.OnBackButtonPressed();
        }

        public BookingCreateDetailsPage()
        {
            InitializeComponent();
        }
        public BookingCreateDetailsPage(BookingManager bookingManager)
        {
            InitializeComponent();

            this.bookingManager = bookingManager;

            // Hands the manager and the value 2 to the offerSelectTop control.
            offerSelectTop.Init(bookingManager, 2);

            if (Device.RuntimePlatform == Device.iOS)
            {
                AutomationProperties.SetHelpText(description, "Beskriv ditt ärende så detaljerat som möjligt");
                AutomationProperties.SetHelpText(header, header.Placeholder + ". Textfält");
            }

            header.Text = bookingManager.BookingInfo.Header;
            header.TextChanged += Header_TextChanged;
            header.Focused += Header_Focused;
            // Called by hand with an empty old value so that loaded text longer than 50 is trimmed
            // back and later state matches the loaded text.
            Header_TextChanged(header, new TextChangedEventArgs("", bookingManager.BookingInfo.Header));

            description.Text = bookingManager.BookingInfo.PatientReason;
            description.TextChanged += Description_TextChanged;
            description.Focused += Description_Focused;
            Description_TextChanged(description, new TextChangedEventArgs("", bookingManager.BookingInfo.PatientReason));

            // Gives the placeholder label the same font size as the description editor.
            placeholder.FontSize = description.FontSize;
        }

        void Header_TextChanged(object sender, TextChangedEventArgs e)
        {
            var current = 0;
            if (e.NewTextValue != null)
            {
                current = e.NewTextValue.Length;
            }

            var max = 50;

            // Going over the limit puts back the previous text, which raises TextChanged again
            // with a valid length; typing a 51st character leaves the 50-character text.
            if (current > max)
            {
                header.Text = e.OldTextValue;
            }
        }
        async void Header_Focused(object sender, FocusEventArgs e)
        {
            // Waits 50 ms off the main thread, then scrolls on the main thread so
            // bookingdetailsedit sits 5 units below the top of the scroller.
            await Task.Run(async () =>
            {
                await Task.Delay(50);
                Device.BeginInvokeOnMainThread(async () => {
                    await scroller.ScrollToAsync(0, bookingdetailsedit.Y - 5, true);
                });
            });
        }
        async void Description_Focused(object sender, FocusEventArgs e)
        {
            await Task.Run(async () =>
            {
                await Task.Delay(50);
                Device.BeginInvokeOnMainThread(async () => {
                    await scroller.ScrollToAsync(0, bookingdetailsedit.Y - 5, true);
                });
            });
        }
        void Description_TextChanged(object sender, TextChangedEventArgs e)
        {
            var current = 0;
            if (e.NewTextValue != null)
            {
                current = e.NewTextValue.Length;
            }

            var max = 230;

            // Written before any revert, so a paste to 231 characters briefly shows (231/230)
            // until the revert's own event rewrites it.
            countlabel.Text = $"({current}/{max})";

            if (current > max)
            {
                description.Text = e.OldTextValue;
            }
            // Bold only at exactly 230; any other count, including a briefly shown overflow, is
            // plain.
            if (current == max)
            {
                countlabel.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                countlabel.FontAttributes = FontAttributes.None;
            }

            // The placeholder label shows only while the description is empty.
            placeholder.IsVisible = current == 0;
        }

        /// <summary>
        /// Checks the description before the header, so when both are blank both are highlighted
        /// and the header gets focus last.
        /// </summary>
        bool ValidateInput()
        {
            bool v = true;

            if (string.IsNullOrWhiteSpace(description.Text))
            {
                description.BackgroundColor = (Color)Application.Current.Resources["WarningColor"];
                description.Focus();
                v = false;
            }
            if (string.IsNullOrWhiteSpace(header.Text))
            {
                header.BackgroundColor = (Color)Application.Current.Resources["WarningColor"];
                header.Focus();
                v = false;
            }

            return v;
        }

        async void ClickedNext(object sender, EventArgs e)
        {
            // Clears earlier warning colours so a field filled since the last attempt no longer
            // looks invalid.
            header.BackgroundColor = Color.White;
            description.BackgroundColor = Color.White;

            if (!ValidateInput())
                return;

            bookingManager.BookingInfo.Header = header.Text;
            bookingManager.BookingInfo.PatientReason = description.Text;

            // The confirm page gets the same manager, so it sees the values just saved.
            await Navigation.PushAsyncSingle(new BookingCreateConfirmPage(bookingManager), true);
        }
    }
}
