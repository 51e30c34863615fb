/*
 * Shows one lab order from an IssueItemEP. The constructor fills in the labels and decides which
 * actions are shown. OnAppearing fetches the result once, draws it through ShowLabResult, marks it
 * read and reloads the issue. Undo posts UndoLabOrder, reloads the issue, and replaces this page
 * with a fresh LabOrderPage through PushAndClearStack, which trims the stack back to the
 * IssuePage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.EP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    /// <summary>
    /// One lab order: its status, its result when there is one, and the test kit registration
    /// and undo while it is still open.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabOrderPage : ContentPage
    {
        readonly IssueItemEP _issueItemEP;
        readonly Issue _issue;
        readonly bool _closesFlow;
        /// <summary>
        /// Set after a successful result fetch, so returning to the page does not fetch it again.
        /// </summary>
        bool _resultLoaded = false;
        /// <summary>
        /// Set while an undo is running. It is cleared only on the error path, because on success
        /// the page is replaced.
        /// </summary>
        bool _isLoading = false;

        /// <summary>
        /// closesFlow: the page was not opened over an IssuePage at the bottom of the stack, so it
        /// ends a modal flow and gets a close button instead of a back button.
        /// </summary>
        public LabOrderPage(IssueItemEP issueItemEP, Issue issue, bool closesFlow, bool afterOrderCreated)
        {
            InitializeComponent();

            _issueItemEP = issueItemEP;
            _issue = issue;
            _closesFlow = closesFlow;

            headerLabel.Text = issueItemEP.Header;
            // An undone order shows the undo text instead of the server's status.
            statusLabel.Text = issueItemEP.IsUndone ? "Ångrad" : issueItemEP.OrderStatus;
            // The page built after an undo passes false, so this section does not come back.
            createdContainer.IsVisible = afterOrderCreated;
            orderedLabel.Text = issueItemEP.SavedTimestamp.ToString("yyyy-MM-dd HH:mm");
            testkitContainer.IsVisible = !string.IsNullOrEmpty(issueItemEP.TestkitNumber);
            testkitLabel.Text = issueItemEP.TestkitNumber;
            resultContainer.IsVisible = issueItemEP.HasLabResult;

            // An order can be changed only while it is neither undone nor answered.
            bool isOpen = !issueItemEP.IsUndone && !issueItemEP.HasLabResult;
            // Registration is offered only while the order has no test kit number; after that,
            // only undo remains.
            registerTestkitButton.IsVisible = isOpen && string.IsNullOrEmpty(issueItemEP.TestkitNumber);
            undoButton.IsVisible = isOpen;

            if (closesFlow)
            {
                NavigationPage.SetHasBackButton(this, false);
                ToolbarItems.Add(new ToolbarItem { Text = "Stäng", Command = new Command(async () => await Navigation.PopModalAsync()) });
            }
        }

        /// <summary>
        /// Pushes labOrderPage and removes the pages between it and the IssuePage at stackIndex, so
        /// back leads to the issue; with no IssuePage (-1) labOrderPage is left alone in the stack.
        /// The IssuePage is redrawn first, as the order has changed.
        /// </summary>
        public static async void PushAndClearStack(ContentPage page, LabOrderPage labOrderPage, int stackIndex)
        {
            var navigation = page.Navigation;
            // The page at stackIndex is redrawn only if it implements IRedrawablePage.
            if (stackIndex >= 0 && navigation.NavigationStack[stackIndex] is IRedrawablePage issuePage)
                issuePage.Redraw();

            await navigation.PushAsync(labOrderPage);

            // Example: stack [IssuePage, A, B] with stackIndex 0 becomes [IssuePage, A, B, New]
            // after the push; index 1 is removed while the count is above 2, leaving [IssuePage,
            // New]. With -1 the loop runs while the count is above 1, leaving only New.
            while (navigation.NavigationStack.Count > stackIndex + 2)
                navigation.RemovePage(navigation.NavigationStack[stackIndex + 1]);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Nothing is fetched for an order without a result, or when the result is already
            // shown.
            if (!_issueItemEP.HasLabResult || _resultLoaded)
                return;

            var resp = await ServiceClient.Post<GetIssueItemLabResultResponse, GetIssueItemLabResultRequest>("GetIssueItemLabResult",
                new GetIssueItemLabResultRequest { IssueItemID = _issueItemEP.IssueItemID });
            if (await ServiceClient.IsLoggedOut(resp))
                return;
            // The indicator is hidden on both success and failure. On failure _resultLoaded stays
            // false, so the next OnAppearing tries again.
            resultIndicator.IsVisible = false;
            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                return;
            }
            _resultLoaded = true;
            ShowLabResult(resp);

            // The result is marked read once. A failed mark is not retried on this page, because
            // _resultLoaded is already set.
            if (!_issueItemEP.ReadByResidentTimeStamp.HasValue)
            {
                var readResp = await ServiceClient.Post<SetIssueItemLabResultReadResponse, SetIssueItemLabResultReadRequest>("SetIssueItemLabResultRead",
                    new SetIssueItemLabResultReadRequest { IssueItemID = _issueItemEP.IssueItemID });
                if (ServiceClient.IsOk(readResp))
                {
                    // The local timestamp is set so the item reads as seen without waiting for the
                    // reload.
                    _issueItemEP.ReadByResidentTimeStamp = DateTime.Now;
                    await App.Current.IssueManager.GetIssueResponse(_issue.IssueID);
                }
            }
        }

        void ShowLabResult(GetIssueItemLabResultResponse resp)
        {
            // Without a matching type, the label's text, colour and visibility are left untouched.
            var insightResultType = EPInsightHelper.GetInsightResultTypeList().FirstOrDefault(m => m.ID == resp.InsightResultTypeID);
            if (insightResultType != null)
            {
                insightLabel.Text = insightResultType.Name;
                insightLabel.TextColor = ApplicationHelper.GetColor((ApplicationHelper.ColorStyleID)insightResultType.ColorID);
                insightLabel.IsVisible = true;
            }

            // Samples are listed on the report, or else under its investigations.
            var samples = resp.Report?.SampleList ?? new List<Sample>();
            if (!samples.Any())
                samples = (resp.Report?.InvestigationList ?? new List<Investigation>()).SelectMany(m => m.InvestigationSampleList ?? new List<Sample>()).ToList();

            foreach (var analysis in samples.SelectMany(m => m.AnalysisList ?? new List<Analysis>()))
            {
                // Unstructured reference text wins. Otherwise the range is built: min 3.5, max
                // 5.0, unit mmol/L gives "3.5 - 5.0 mmol/L".
                string reference = !string.IsNullOrWhiteSpace(analysis.ReferenceUnstructured)
                    ? analysis.ReferenceUnstructured
                    : analysis.ReferenceMin + " - " + analysis.ReferenceMax + " " + analysis.ValueUnit;

                analysisDrop.Children.Add(new Label { Text = analysis.AnalysisName, Style = (Style)Application.Current.Resources["labelForData"] });
                // Value is preferred over ValueResultText; only a ValueOutOfReference of true
                // makes it bold.
                analysisDrop.Children.Add(new Label
                {
                    Text = (analysis.Value ?? analysis.ValueResultText) + " " + analysis.ValueUnit,
                    Style = (Style)Application.Current.Resources["labelData"],
                    FontAttributes = analysis.ValueOutOfReference == true ? FontAttributes.Bold : FontAttributes.None
                });
                analysisDrop.Children.Add(new Label
                {
                    Text = "Referensintervall: " + reference.Trim() + (analysis.ValueOutOfReference == true ? " (utanför)" : ""),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)Application.Current.Resources["LightTextColor"]
                });
            }
        }

        async void RegisterTestkitButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RegisterTestkitPage(_issueItemEP, _issue));
        }

        async void UndoButton_Clicked(object sender, EventArgs e)
        {
            // While an undo is running, further taps do nothing.
            if (_isLoading)
                return;
            if (!await DisplayAlert("Ångra beställning", "Vill du ångra beställningen av provtagningen?", "Ja, ångra", "Nej"))
                return;

            // Set only after the resident confirms, so cancelling the dialog changes nothing.
            _isLoading = true;
            undoButton.IsEnabled = false;

            var resp = await ServiceClient.Post<UndoLabOrderResponse, UndoLabOrderRequest>("UndoLabOrder",
                new UndoLabOrderRequest { IssueItemID = _issueItemEP.IssueItemID, PersonalNumber = App.Current.ResidentProfile.PersonalNumber });
            if (await ServiceClient.IsLoggedOut(resp))
                return;
            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                _isLoading = false;
                undoButton.IsEnabled = true;
                return;
            }

            // The page is replaced by one showing the undone order from the issue as saved.
            var issueResp = await App.Current.IssueManager.GetIssueResponse(_issue.IssueID);
            if (await ServiceClient.IsLoggedOut(issueResp))
                return;
            if (!ServiceClient.IsOk(issueResp))
            {
                await ServiceClient.HandleGeneralError(issueResp.Result);
                // If the issue cannot be reloaded after a successful undo, the page is popped
                // instead of replaced.
                await Navigation.PopAsync();
                return;
            }
            // The item is found again by IssueItemID, so the new page shows the undo state as
            // saved.
            var issueItemEP = issueResp.Issue.IssueItemEPList.First(m => m.IssueItemID == _issueItemEP.IssueItemID);
            // The new page keeps closesFlow. Because this page lies above the IssuePage,
            // PushAndClearStack removes it.
            PushAndClearStack(this, new LabOrderPage(issueItemEP, issueResp.Issue, _closesFlow, false), AppHelper.NavigationStackIssuePageIndex(this));
        }
    }
}
