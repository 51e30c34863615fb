/*
 * Builds a page listing issues from the issue manager in two groups: "hot" issues first, then the
 * rest, each sorted by SmallestTimeDiffFromNowSeconds. Update (on appearing or on a resident
 * reload) and the refresh command both lead to GetStuffNow, which skips the call while IsWorking
 * is set, fetches the list and fills the dropper container through SetDataInGUI. Only the first 31
 * remaining issues are added at once. The others wait in HiddenIssueList and are added in batches
 * when the list's placeholder item appears.
 */
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IssuesPage : CustomContentPage, IResidentDependent
	{
		IssuesViewModel _pm;
		public IssuesPage()
		{
			InitializeComponent();

			_pm = new IssuesViewModel();

			// Refresh reloads the manager's issues and rebuilds directly, bypassing the version
			// check in Update.
			_pm.RefreshCommand = new Command(async () =>
			{
				App.Current.IssueManager.LoadIssues();
				await GetStuffNow();
			});

			BindingContext = _pm;
		}

		public async Task ReloadResident(int? fromInternalTabId)
		{
			// Clearing IsInitiated forces the next Update to rebuild even if the version has not
			// changed; only tab id 4 rebuilds at once.
			_pm.IsInitiated = false;
			dropper.Children.Clear();

			if (fromInternalTabId != null && fromInternalTabId == 4)
			{
				await Update();
			}
		}
		

		protected async override void OnAppearing()
		{
			base.OnAppearing();			
			await Update();
		}

		private async System.Threading.Tasks.Task Update()
		{
			// Rebuilds on first showing, or when the manager reports a version different from the
			// one last stored.
			if (!_pm.IsInitiated || App.Current.IssueManager.NeedUpdateMyIssues(_pm.IssuesVersion))
			{
				_pm.IsInitiated = true;
				await GetStuffNow();
			}
		}

		private async Task GetStuffNow()
		{
			if (_pm.IsWorking)
			{
				return;
			}

			_pm.IsWorking = true;


			var resp = await App.Current.IssueManager.GetIssueListResponse(true);
			// The version is stored before the response is checked, so a failed fetch still marks
			// that version as seen.
			_pm.IssuesVersion = App.Current.IssueManager.IssuesVersion;

			if (await ServiceClient.IsLoggedOut(resp.response))
			{
				_pm.IsWorking = false;
				return;
			}

			if (ServiceClient.IsOk(resp.response))
			{
				SetDataInGUI(resp);
			}
			else if (resp.response != null)
			{
				// A non-OK response clears the page; a null response leaves the existing items in
				// place.
				SetDataInGUI(null);

				await ServiceClient.HandleGeneralError(resp.response?.Result, null);
			}

			_pm.IsWorking = false;
		}

		private void SetDataInGUI((Response response, List<Issue> issues)? resp)
		{
			dropper.Children.Clear();
			_pm.HiddenIssueList = new List<Issue>();
			if (resp == null || resp.Value.issues == null) return;
			

			if (resp.Value.issues.Count() == 0)
			{
				dropper.Children.Add(new NoIssues());
				return;
			}


			// Both groups are read from IssueManager.IssueList; the fetched issues only decide
			// between the empty and non-empty cases.
			var hot = App.Current.IssueManager.IssueList.Where(m => m.IsHot).OrderBy(n => n.SmallestTimeDiffFromNowSeconds).ToList();

			var spacing = (double)Application.Current.Resources["HomePageSpacing"];
			var thickness = (double)Application.Current.Resources["HomePagePadding"];
			var rest = App.Current.IssueManager.IssueList.Where(m => !hot.Select(n => n.IssueID).Contains(m.IssueID)).OrderBy(m => m.SmallestTimeDiffFromNowSeconds).ToList();

			if (hot.Count() > 0)
			{
				var hotLbl = new Label { Text = "AKTUELLA ÄRENDEN", Style = (Style)Application.Current.Resources["headerLabelStyle"] };
				hotLbl.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				hotLbl.SetValue(AutomationProperties.HelpTextProperty, $"Rubrik. {hot.Count()} ärenden");
				dropper.Children.Add(hotLbl);

				foreach (var i in hot)
				{
					// The last hot item gets no bottom spacing.
					dropper.Children.Add(new IssueListItem(i) { Padding = new Thickness(thickness, 0, thickness, i != hot.Last() ? spacing : 0) });
				}
			}

			if (rest.Count() > 0)
			{
				var otherLbl = new Label { Text = "TIDIGARE ÄRENDEN", Style = (Style)Application.Current.Resources["headerLabelStyle"] };
				otherLbl.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
				otherLbl.SetValue(AutomationProperties.HelpTextProperty, $"Rubrik. {rest.Count()} ärenden");
				dropper.Children.Add(otherLbl);
				for (var i = 0; i < rest.Count(); i++)
				{
					var mess = rest.ElementAt(i);
					// Indices 0 to 30 are shown, so with 40 remaining issues, 31 are added and 9
					// are hidden.
					if (i > 30)
					{
						_pm.HiddenIssueList.Add(mess);
						continue;
					}

					dropper.Children.Add(new IssueListItem(mess) { Padding = new Thickness(thickness, 0, thickness, spacing) });
				}

				// resterande
				if (_pm.HiddenIssueList.Count() != 0)
				{
					// to force the loading indicator to draw
					list.ItemsSource = new List<Issue> { new Issue() };
				}
			}
		}

		

		async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			await Task.Delay(500);

			var spacing = (double)Application.Current.Resources["HomePageSpacing"];
			var thickness = (double)Application.Current.Resources["HomePagePadding"];


			int c = 0;
			foreach (var i in _pm.HiddenIssueList)
			{
				c++;
				dropper.Children.Add(new IssueListItem(i) { Padding = new Thickness(thickness, 0, thickness, spacing) });
				// c is counted before the break check, so up to 31 items are added per batch, and
				// RemoveRange drops exactly those.
				if (c > 30) break;
			}
			_pm.HiddenIssueList.RemoveRange(0, c);

			
			// Keeping a one-item source while hidden issues remain lets ItemAppearing fire again
			// for the next batch.
			if (_pm.HiddenIssueList == null || _pm.HiddenIssueList.Count() == 0)
				list.ItemsSource = new List<Issue>();
			else
				list.ItemsSource = new List<Issue> { new Issue() };

		}

	}
}
