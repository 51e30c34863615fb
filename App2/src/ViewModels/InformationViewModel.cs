using System;
using MvvmHelpers;
using Xamarin.Forms;
using _WELVOTRO.MobileCommon;

namespace App2.ViewModels
{
    /// <summary>
    /// An information step: its text, and the "Nästa" button that marks it as read. A step read
    /// earlier only shows its text and when it was read. A new step opened from the issue page is
    /// marked as read when it appears; from an offer it is marked only on "Nästa", since that
    /// starts the issue.
    /// </summary>
    public class InformationViewModel : BaseViewModel
    {
        private readonly OfferMiniViewModel offerMiniViewModel;
        private readonly DateTime historicalEventDate;
        private readonly string personalNumber;
        private readonly PathwayStep pathwayStep;
        private bool nextIsBusy;
        private bool nextIsEnabled;
        private Command nextClickedCommand;

        public InformationViewModel(OfferMiniViewModel offerMiniViewModel, int? issueID, bool alreadyRead, DateTime historicalEventDate, string personalNumber, PathwayStep pathwayStep, bool fromIssuePage)
        {
            this.offerMiniViewModel = offerMiniViewModel;
            this.historicalEventDate = historicalEventDate;
            this.personalNumber = personalNumber;
            this.pathwayStep = pathwayStep;
            IssueID = issueID;
            IssueItemID = pathwayStep.IssueItemID;
            IssueItemHeader = pathwayStep.Header;
            InformationText = pathwayStep.Description ?? "";
            PreviouslyReadIsVisible = alreadyRead;
            NextIsVisible = !alreadyRead;
            AutoSaveOnAppear = !alreadyRead && fromIssuePage;
        }

        public int? IssueID { get; set; }
        public string IssueItemID { get; set; }
        public string IssueItemHeader { get; }
        public string InformationText { get; }

        public bool AutoSaveOnAppear { get; set; }

        /// <summary>
        /// The page is always pushed onto the navigation stack of the page that opened the step, so
        /// it goes back with a pop.
        /// </summary>
        public bool UseBackButton => true;
        public bool IsNavigateBackVisible => UseBackButton;
        public bool IsNavigateCloseVisible => !UseBackButton;

        public bool PreviouslyReadIsVisible { get; }
        public string PreviouslyReadText => "Läst " + AppHelper.FormatDateTimeBooking(historicalEventDate);

        public bool NextIsVisible { get; }

        /// <summary>
        /// Room below the text so its end can be scrolled clear of the floating button.
        /// </summary>
        public double VerticalBottomSpace => NextIsVisible ? 40 + App.Current.NextButtonMargin.Bottom + 20 : App.Current.SafeBottomPadding;

        public Command NextClickedCommand
        {
            get => nextClickedCommand;
            set => SetProperty(ref nextClickedCommand, value);
        }

        public bool NextIsBusy
        {
            get => nextIsBusy;
            set => SetProperty(ref nextIsBusy, value);
        }

        public bool NextIsEnabled
        {
            get => nextIsEnabled;
            set => SetProperty(ref nextIsEnabled, value, onChanged: () => NextClickedCommand?.ChangeCanExecute());
        }

        public SaveInformationRequest SaveInformationRequest => new SaveInformationRequest
        {
            IssueID = IssueID,
            GivenOfferID = offerMiniViewModel?.GivenOfferID,
            PersonalNumber = personalNumber,
            OfferID = offerMiniViewModel?.OfferID,
            BehaviourNodeID = pathwayStep.BehaviourNodeID ?? 0,
            IssueHeader = offerMiniViewModel?.OfferName
        };
    }
}
