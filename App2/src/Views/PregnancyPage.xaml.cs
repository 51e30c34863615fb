/*
 * Builds the pregnancy page through an async factory, because marking the assigned delivery unit
 * as read needs a server call before the page exists. The factory sends that call only when a unit
 * is assigned and no read time is stored yet. On success it stamps the local item with the
 * device's current time; a failed call is ignored and the page still opens. The private
 * constructor fills the unit and saved-choice labels from the item and the app's unit list.
 */
using _WELVOTRO.MobileCommon;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    /// <summary>
    /// Shows the delivery unit assigned for a pregnancy. Opening the page marks a newly assigned
    /// unit as read.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PregnancyPage : ContentPage
    {
        public static async Task<Page> NewPageAsync(IssueItemPregnancy issueItemPregnancy)
        {
            if (issueItemPregnancy.AssignedPartusUnitID != null && issueItemPregnancy.ReadAssignedPartusUnitTimestamp == null)
            {
                var request = new SetReadAssignedPartusUnitTimestampRequest
                {
                    IssueItemID = issueItemPregnancy.IssueItemID,
                    PersonalNumber = App.Current.ResidentProfile.PersonalNumber
                };
                var response = await ServiceClient.Post<SetReadAssignedPartusUnitTimestampResponse, SetReadAssignedPartusUnitTimestampRequest>("SetReadAssignedPartusUnitTimestamp", request);
                if (ServiceClient.IsOk(response))
                {
                    issueItemPregnancy.ReadAssignedPartusUnitTimestamp = DateTime.Now;
                }
            }
            return new PregnancyPage(issueItemPregnancy);
        }

        private PregnancyPage(IssueItemPregnancy issueItemPregnancy)
        {
            InitializeComponent();
            // With no assigned ID the label shows the not-yet-assigned text. If the ID is missing
            // from App.Current.UnitList, it shows the unknown-unit text instead.
            partusUnitLabel.Text = issueItemPregnancy.AssignedPartusUnitID == null
                ? "Ingen förlossningsenhet är tilldelad ännu."
                : App.Current.UnitList.FirstOrDefault(x => x.UnitID == issueItemPregnancy.AssignedPartusUnitID)?.UnitName ?? "Okänd enhet";
            // The saved-choice row stays hidden unless a choice time exists.
            if (issueItemPregnancy.UnitChoiceSavedTimestamp.HasValue)
            {
                unitChoiceLabel.Text = AppHelper.FormatDateTimeChat(issueItemPregnancy.UnitChoiceSavedTimestamp.Value, true);
                unitChoiceStack.IsVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            titleViewGrid.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            titleViewGrid.OnDisappearing();
        }
    }
}
