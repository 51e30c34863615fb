using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormQuestionSingleChoiceItem : ContentView
    {
        /// <summary>
        /// Starts false, yet no style is applied until IsToggled is first set.
        /// </summary>
        bool isToggled;

        /// <summary>
        /// Unik id mot backenden, som anger fraågaelementet
        /// </summary>
        public int QuestionItemID { get; set; }

        /// <summary>
        /// Kickassevent
        /// </summary>
        public event EventHandler OnClicked = delegate { };

        public FormQuestionSingleChoiceItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Applicerar stylingen av komponenten
        /// </summary>
        private void SetStyle()
        {
            // Brand and white swap between background and text, and the screen-reader help text
            // changes with them, so the visual and spoken state always match.
            if (isToggled)
            {
                AutomationProperties.SetHelpText(button, "Vald radioknapp");
                button.BackgroundColor = (Color)Application.Current.Resources["Primary"];
                button.TextColor = Color.White;
            }
            else
            {
                AutomationProperties.SetHelpText(button, "Radioknapp");
                button.TextColor = (Color)Application.Current.Resources["Primary"];
                button.BackgroundColor = Color.White;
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

        /// <summary>
        /// Kick ass extension till button.text
        /// </summary>
        public string Title
        {
            get { return (button.Text); }
            set { button.Text = value; }
        }

        /// <summary>
        /// Fångar clickeventet och epslar ut till det som kallat
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Clicked(object sender, EventArgs e)
        {
            IsToggled = true;

            // Sets the toggled state before raising the event, so handlers already see this item
            // as selected. OnClicked starts with an empty delegate, so Invoke never fails when no
            // one has subscribed. Tapping only selects; a second tap does not deselect.
            OnClicked.Invoke(this, e);
        }
    }
}
