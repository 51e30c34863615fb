/*
 * Shows a busy indicator with a status line that SetDone can switch to a finished state, and a
 * cancel button that asks the user to confirm before raising OnCancelEvent, using CancelMessage as
 * the dialog text.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Progress : ContentView
    {
        public string StatusText
        {
            set => statuslabel.Text = value;
            get => statuslabel.Text;
        }

        public event EventHandler OnCancelEvent;
        public string CancelMessage { get; set; }

        public Progress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Swaps the spinner for the done icon and then replaces the status text.
        /// </summary>
        public void SetDone(string txt)
        {
            loading.IsVisible = false;
            doneIcon.IsVisible = true;
            StatusText = txt;
        }

        async void CancelClicked(object sender, EventArgs e)
        {
            // With no subscriber the click does nothing, and no confirmation dialog is shown.
            if (OnCancelEvent == null)
                return;

            var shouldCancel = await App.Current.MainPage.DisplayAlert(
                "Avbryt",
                CancelMessage,
                "Ja",
                "Nej"
                );
            if (shouldCancel)
            {
                OnCancelEvent.Invoke(this, new EventArgs());
            }
        }
    }
}
