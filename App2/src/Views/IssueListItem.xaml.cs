using System;
using System.Linq;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    /// <summary>
    /// One issue in a list: its header, the step that wants the resident's attention and a badge
    /// counting the steps with news. A tap opens the issue, or hands it to onTapped when given.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IssueListItem : ContentView
    {
        private readonly Issue issue;
        private readonly Func<Issue, Task> onTapped;
        private bool isOpening;

        public IssueListItem(Issue issue, Func<Issue, Task> onTapped = null)
        {
            this.issue = issue;
            this.onTapped = onTapped;
            InitializeComponent();

            var steps = (issue.Pathway?.PathwayStepList ?? new System.Collections.Generic.List<PathwayStep>())
                .Select(m => (step: m, viewModel: new PathwayStepViewModel(m, issue)))
                .ToList();
            // The first step that is active, has news or an open chat is the one the row tells of.
            var ongoing = steps.FirstOrDefault(m => m.viewModel.StepIsOngoing);

            string statusText;
            if (issue.StoppedByResidentDateTime != null)
            {
                statusText = "Avslutat av dig";
            }
            else if (issue.StoppedBySystemDateTime != null)
            {
                statusText = "Automatiskt avslutat";
            }
            else if (ongoing.step != null)
            {
                statusText = ongoing.step.Header?.Trim() + ": " + ongoing.viewModel.SelectTextTuple.Item1.Replace(Environment.NewLine, " ");
            }
            else
            {
                statusText = issue.IsActive ? "" : "Avslutat";
            }

            headerLabel.Text = issue.Header;
            statusLabel.Text = statusText;
            statusLabel.IsVisible = !string.IsNullOrWhiteSpace(statusText);
            iconLabel.Text = ongoing.viewModel?.IconText ?? "";

            var notifyCount = steps.Count(m => m.viewModel.ShowNotify);
            if (notifyCount > 0)
            {
                // The badge overlays the icon cell, as on the cancelled items of the issue page.
                theGrid.Children.Add(new NotifyBadge { Text = notifyCount.ToString(), BadgeSize = 16 }, 0, 0);
            }

            AutomationProperties.SetName(theGrid, $"{issue.Header}. {statusText}" + (notifyCount > 0 ? $" {notifyCount} nya händelser." : ""));
        }

        private async void Issue_Tapped(object sender, EventArgs e)
        {
            // One tap opens one issue page, even if more taps come while it is being pushed.
            if (isOpening)
            {
                return;
            }
            isOpening = true;

            if (onTapped != null)
            {
                await onTapped(issue);
            }
            else
            {
                // The issue page closes itself with a modal pop, so it is shown in a modal
                // navigation page of its own.
                await Navigation.PushModalAsyncSingle(new NavigationPage(new IssuePage(issue)));
            }

            isOpening = false;
        }
    }
}
