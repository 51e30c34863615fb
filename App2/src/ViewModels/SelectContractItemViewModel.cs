/*
 * Bindable row for one IssueItemContract. SelectContractViewModel sets IsLastItem on the final
 * row, and ActivityIndicatorIsOn shows progress while that contract is fetched.
 */
using _WELVOTRO.MobileCommon;
using MvvmHelpers;

namespace App2.ViewModels
{
    /// <summary>
    /// One signed consent in the list of SelectContractPage.
    /// </summary>
    public class SelectContractItemViewModel : ObservableObject
    {
        bool activityIndicatorIsOn;

        public IssueItemContract IssueItemContract { get; set; }

        public bool IsLastItem { get; set; }

        public bool ActivityIndicatorIsOn
        {
            get => activityIndicatorIsOn;
            set => SetProperty(ref activityIndicatorIsOn, value);
        }

        /// <summary>
        /// With no signing timestamp the date part is empty, so the text ends after "signerat ".
        /// </summary>
        public string VoiceOverName => IssueItemContract.Header + ", signerat " + IssueItemContract.SignedByResidentTimestamp?.ToString("yyyy-MM-dd");
    }
}
