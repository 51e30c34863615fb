/*
 * A toggleable item view whose taps flip its state, restyle an icon label and its accessibility
 * help text, and play a short scale animation; Title sets both the visible text and the button's
 * accessible name.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormQuestionMultiChoiceItem : ContentView {

        private bool isToggled;

        public int QuestionItemID { get; set; }

        public FormQuestionMultiChoiceItem() {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps icon, font and help text in step with isToggled; only the IsToggled setter calls
        /// it, so writing the field directly would leave visuals stale.
        /// </summary>
        private void SetStyle() {

            if (isToggled) {
                AutomationProperties.SetHelpText(button, "Vald kryssruta");
                switchLabel.Text = "\uF14A";
                switchLabel.FontFamily = "FASolid";
            }
            else {
                AutomationProperties.SetHelpText(button, "Kryssruta");
                switchLabel.Text = "\uF0C8";
                switchLabel.FontFamily = "FARegular";
            }
        }

        public bool IsToggled {
            get { return isToggled; }
            set {
                isToggled = value;
                SetStyle();
            }
        }

        public string Title {
            get { return label.Text; }
            set {
                AutomationProperties.SetName(button, value);
                label.Text = value;
            }
        }

        /// <summary>
        /// The state flips first, so the branch sees the new value: on starts at 1.20 scale, off at
        /// 0.90, both easing to 1.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e) {
            IsToggled = !IsToggled;

            if (IsToggled) {
                // Stops any running scale so rapid taps restart from the fixed starting size.
                switchLabel.CancelAnimations();
                switchLabel.Scale = 1.20;
                switchLabel.ScaleTo(1, 250); // 250 ms animation
            }
            else {
                switchLabel.CancelAnimations();
                switchLabel.Scale = 0.90;
                switchLabel.ScaleTo(1, 250); // 250 ms animation
            }
        }
    }
}
