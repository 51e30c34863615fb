using System;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using App2.Views;
using Xamarin.Essentials;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using static Xamarin.Forms.Color;

namespace App2
{
    public partial class App : Application
    {
        public async Task AgentStateToggle(int fromInternalTabId, bool switchingToChild)
        {
            // Issues and extended settings are reloaded before any tab reloads its resident, so
            // pages that read them see the new resident's data.
            IssueManager.LoadIssues();
            LoadExtendedSettings();
            TabbedPage tabs = (TabbedPage)Current.MainPage;
            var childCount = tabs.Children.Count();
            var hasSetBar = false;
            // Every tab is walked, not just the selected one; the selected tab only gets the
            // status bar set here, and when switching to a child it is skipped so it is not
            // reloaded twice.
            for (int i = 0; i < childCount; i++)
            {
                var child = tabs.Children[i];
                if (child == tabs.CurrentPage)
                {
                    Current.StatusBarModeSet(SessionViewModel.AgentStateIsActive ? StatusBarMode.Agent : StatusBarMode.HomeowGrey);
                    hasSetBar = true;  //needs this because it doesn't reload the resident on the currently active tab
                    if (switchingToChild)
                    {
                        continue;  //since the switch to child will happen in AgentResidentProfileSet
                    }
                }

                if (child is IResidentDependent dependent)
                {
                    await dependent.ReloadResident(fromInternalTabId);
                }
            }

            // Covers the case where no child matched CurrentPage, so the status bar colour always
            // follows the agent state after a toggle.
            if (!hasSetBar)
            {
                Current.StatusBarModeSet(SessionViewModel.AgentStateIsActive ? StatusBarMode.Agent : StatusBarMode.HomeowGrey);
            }
        }

        /// <summary>
        /// A null profile means leaving agent mode: the session falls back to the logged-in
        /// resident and the agent type is cleared, whatever agentType was passed.
        /// </summary>
        public void AgentResidentProfileSet(GetResidentProfileResponse relatedResidentProfile, AgentType? agentType = null)
        {
            if (relatedResidentProfile == null)
            {
                ResidentProfile = ResidentProfileLoggedIn;
                AgentType = null;
            }
            else
            {
                ResidentProfile = relatedResidentProfile;
                AgentType = agentType;
            }

            // Broadcast after both fields are set so listeners never see a profile paired with a
            // stale agent type.
            SessionViewModel.BroadcastChanges();
        }

        public void GoToProfilePage()
        {
            TabbedPage tabs = (TabbedPage)Current.MainPage;
            // Relies on the profile tab being the last child and the units tab being the second;
            // reordering tabs breaks both methods.
            tabs.CurrentPage = tabs.Children.Last();
        }
        public void GoToUnitsPage()
        {
            TabbedPage tabs = (TabbedPage)Current.MainPage;
            tabs.CurrentPage = tabs.Children.ElementAt(1);
        }

        public void StatusBarModeSet(StatusBarMode mode )
        {
            var mgr = DependencyService.Get<IStatusBarStyleManager>(DependencyFetchTarget.GlobalInstance);
            // With no status bar manager registered the call does nothing; the three colours come
            // from the app resources and each key must exist.
            if (mgr != null)
            {
                string notAgent = AppHelper.XamarinColorToHex((Color)Application.Current.Resources["NotAgent"], true);
                string agent = AppHelper.XamarinColorToHex((Color)Application.Current.Resources["Agent"], true);
                string videoMeeting = AppHelper.XamarinColorToHex((Color)Application.Current.Resources["VideoMeetingColor"], true);
                mgr.SetMode(mode, notAgent, agent, videoMeeting);
            }
        }

        public bool OpenUrlInAOWeb(string url)
        {
            Page webPage = Application.Current.MainPage;
            if (webPage is NavigationPage navPage)
            {
                if (navPage.RootPage is AOWebPage a)
                {
                    a.GoToUrl(url);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Without a logged-in profile the link is only stored with its time, to be handled once
        /// login exists; a second early link replaces the first.
        /// </summary>
        public void OpenPageFromUrl(string url)
        {
            if (Current == null)
            {
                return;
            }
            //have to handle it later if already loading the Resident Page
            if (Current.ResidentProfileLoggedIn != null)
            {
                HandleAppLaunchEvent(url, DateTime.Now);
            }
            else
            {
                PendingAppLaunchUrl = url;
                PendingAppLaunchTimestamp = DateTime.Now;
            }
        }

        private string GetHsaid(NameValueCollection paramCollection)
        {
            if (paramCollection == null)
            {
                return null;
            }
            string key = "hsaid";
            string hsaidValue = null;
            if (paramCollection.AllKeys.Contains(key))
            {
                hsaidValue = paramCollection[key];
            }

            return hsaidValue;
        }

        /// <summary>
        /// With no slash, LastIndexOf gives -1, so the whole string is returned; a trailing slash
        /// gives an empty string.
        /// </summary>
        private string GetStringAfterLastSlash(string stringToSearch)
        {
            return stringToSearch.Substring(stringToSearch.LastIndexOf("/", StringComparison.Ordinal) + 1);
        }
    }
}
