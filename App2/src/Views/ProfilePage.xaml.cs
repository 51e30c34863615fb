/*
 * Binds the profile tab to the session view model and rebuilds the list of persons to act for each
 * time the page appears. Choosing another person loads that person's profile from the server and
 * switches into agent mode for them. Choosing the logged-in resident clears the agent profile and
 * switches back. Adding a ward hands a new view model to the add page; when this page reappears it
 * reads that model once, and if SwitchToPnr was set it switches to that person at once.
 */
using System.Linq;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    /// <summary>
    /// The last tab: the shown resident's profile as the session view model gives it, and, where the
    /// agent module is on, the persons the logged-in resident can act for (a tap switches) and adding
    /// a child.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : CustomContentPage
    {
        /// <summary>
        /// Set only while the add-ward page is open, and cleared on the next appearance so that its
        /// result is acted on once.
        /// </summary>
        ActAsAgentAddWardViewModel _addWardPm;

        public ProfilePage()
        {
            InitializeComponent();
            BindingContext = App.Current.SessionViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            var pm = _addWardPm;
            _addWardPm = null;
            ShowAgentItems();
            if (pm?.SwitchToPnr != null)
            {
                // SwitchToPnr must appear in UpdatedRelationList, because First throws otherwise.
                await ActAs(pm.UpdatedRelationList.First(m => m.PersonalNumber == pm.SwitchToPnr));
            }
        }

        /// <summary>
        /// The logged-in resident first (to act for oneself again), then the relations.
        /// </summary>
        void ShowAgentItems()
        {
            agentStack.Children.Clear();
            var me = App.Current.ResidentProfileLoggedIn;
            if (me == null)
            {
                return;
            }
            // Built from the logged-in profile so that choosing it takes the non-ward branch in
            // ActAs.
            var self = new ResidentProfileRelation { PersonalNumber = me.PersonalNumber, FirstName = me.FirstName, LastName = me.LastName };
            foreach (var relation in new[] { self }.Concat(me.ResidentProfileRelationList))
            {
                var item = new ActAsAgentItem(relation, false);
                item.OnSelected += async (sender, e) => await ActAs(((ActAsAgentEventArgs)e).relation);
                agentStack.Children.Add(item);
            }
        }

        async Task ActAs(ResidentProfileRelation relation)
        {
            // Compared with the logged-in resident rather than the shown one, so the self entry
            // means leaving agent mode.
            var toWard = relation.PersonalNumber != App.Current.ResidentProfileLoggedIn.PersonalNumber;
            if (toWard)
            {
                // A logged-out or failed fetch returns before the agent state is changed.
                var resp = await ServiceClient.Post<GetResidentProfileResponse, string>("GetResidentProfile", relation.PersonalNumber);
                if (await ServiceClient.IsLoggedOut(resp))
                {
                    return;
                }
                if (!ServiceClient.IsOk(resp))
                {
                    await ServiceClient.HandleGeneralError(resp.Result);
                    return;
                }
                App.Current.AgentResidentProfileSet(resp, (AgentType)relation.AgentType);
            }
            else
            {
                App.Current.AgentResidentProfileSet(null);
            }
            // Called on both branches, with toWard as its flag.
            await App.Current.AgentStateToggle((int)MainPageEnum.PalletTab, toWard);
        }

        async void MessagesButton_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new Xamarin.Forms.NavigationPage(await MessageListPage.NewPageAsync()));
        }

        async void AuthorButton_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new AuthorPage());
        }

        async void ContractsButton_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new Xamarin.Forms.NavigationPage(new SelectContractPage()));
        }

        async void AddWardButton_Clicked(object sender, System.EventArgs e)
        {
            _addWardPm = new ActAsAgentAddWardViewModel();
            await Navigation.PushAsync(new ActAsAgentAddWardPage(_addWardPm));
        }
    }
}
