/*
 * Single-choice radio option: a tap marks it selected, raises OnClicked and pulses the indicator
 * label; setting IsToggled redraws the indicator glyph and accessibility help text, and this view
 * never sets it back to false itself.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormQuestionSingleChoiceRadioItem : ContentView
    {
        public int QuestionItemID { get; set; } = 0;
        /// <summary>
        /// The empty delegate lets OnClicked be raised without a null check when nobody subscribed.
        /// </summary>
        public event EventHandler OnClicked = delegate { };
        public FormQuestionSingleChoiceRadioItem()
        {
            InitializeComponent();
        }

        private void SetStyle()
        {
            if (isToggled)
            {
                AutomationProperties.SetHelpText(button, "Vald radioknapp");
                switchLabel.Text = "\uF192";
                switchLabel.FontFamily = "FARegular";
            }
            else
            {
                AutomationProperties.SetHelpText(button, "Radioknapp");
                switchLabel.Text = "\uF111";
                switchLabel.FontFamily = "FARegular";
            }
        }
        private bool isToggled = false;
        public bool IsToggled
        {
            set
            {
                isToggled = value;
                SetStyle();
            }
            get
            {
                return isToggled;
            }
        }


        /// <summary>
        /// The title also becomes the button's accessible name, so screen readers announce the
        /// visible text.
        /// </summary>
        public string Title
        {
            set
            {
                AutomationProperties.SetName(button, value);
                label.Text = value;

            }
            get
            {
                return label.Text;
            }

        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Set before raising OnClicked, so handlers already see this item as toggled.
            IsToggled = true;

            OnClicked(this, e);

            // Cancelling first makes repeated taps restart the pulse at 1.2, easing back to 1 over
            // 250 ms.
            switchLabel.CancelAnimations();
            switchLabel.Scale = 1.2;
            switchLabel.ScaleTo(1, 250);
        }
    }
}
