/*
 * Shows one resident relation as a tappable row with a formatted name and personal number, and
 * switches between a select mode and a delete mode. In select mode a tap raises OnSelected
 * carrying the relation. In edit mode taps are ignored and the delete button raises OnDeleted,
 * hiding itself behind a spinner. A parent calls SetEditing to change mode or to restore the row
 * after a delete.
 */
using _WELVOTRO.MobileCommon;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActAsAgentItem : ContentView
    {
        private ResidentProfileRelation relation;
        private bool isEditing;

        /// <summary>
        /// Both events start with an empty handler, so Invoke works even when nothing has
        /// subscribed.
        /// </summary>
        public event EventHandler OnSelected = (a, b) => { };
        public event EventHandler OnDeleted = (a, b) => { };

        public ActAsAgentItem()
        {
            InitializeComponent();
        }

        public ActAsAgentItem(ResidentProfileRelation relation, bool isEditingFromStart)
        {
            this.relation = relation;
            InitializeComponent();
            labelPatName.Text = AppHelper.FormatName(relation.FirstName,
                relation.LastName, relation.PersonalNumber, false);
            labelPatId.Text = AppHelper.FormatPnr(relation.PersonalNumber);

            // Screen readers announce the whole row as one element with name and id.
            AutomationProperties.SetName(this, $"{labelPatName.Text}, {labelPatId.Text}");
            AutomationProperties.SetHelpText(this, "Knapp");
            AutomationProperties.SetIsInAccessibleTree(this, true); // Enablera för AVO, voiceover etc.  

            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // isEditing is read at tap time, so later SetEditing calls change what a tap
                    // does without replacing the recognizer.
                    if (!isEditing)
                    {
                        OnSelected.Invoke(this, new ActAsAgentEventArgs
                        {
                            relation = relation
                        });
                    }
                })
            });
            deleteButton.Clicked += DeleteButton_Clicked;
            labelSubjectIcon.Text = IsChild ? "\uf1ae" : "\uf183";

            // Called last because it uses controls created by InitializeComponent.
            SetEditing(isEditingFromStart);
        }

        private void DeleteButton_Clicked(object sender, EventArgs e)
        {
            if (isEditing)
            {
                // The spinner replaces the button, so it can't be pressed twice; it stays until
                // SetEditing runs again.
                activityIndicator.IsVisible = true;
                deleteButton.IsVisible = false;
                OnDeleted.Invoke(this, new ActAsAgentEventArgs
                {
                    relation = relation
                });
            }
        }

        public void SetEditing(bool isEditing)
        {
            this.isEditing = isEditing;
            activityIndicator.IsVisible = false;
            if (isEditing)
            {
                // While editing, the row is no longer announced as one element, since tapping it
                // does nothing in this mode.
                AutomationProperties.SetIsInAccessibleTree(this, false);
                rightArrow.IsVisible = false;
                deleteButton.IsVisible = true;
            }
            else
            {
                AutomationProperties.SetIsInAccessibleTree(this, true); // Enablera för AVO, voiceover etc.  
                deleteButton.IsVisible = false;
                rightArrow.IsVisible = true;
            }
        }

        public bool IsChild => relation.AgentType == 1;
    }
}
