/*
 * Shows an issue's information item, records it as read on the server, then reloads the issue and
 * can move on to finishing the item. The constructor sets up the view model and the Next command.
 * OnAppearing may save once on its own. SaveInformation posts the read request, reloads the issue,
 * redraws the issue page and trims the navigation stack. The saveAsReadSuccess flag decides
 * whether Next saves first or finishes the item. Back navigation is ignored while NextIsBusy is
 * set.
 */
using App2.ViewModels;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using _WELVOTRO.MobileCommon;
using App2.Views.NavigationBar;
using App2.Helpers;

namespace App2.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class InformationPage : ContentPage
  {
    /// <summary>
    /// Becomes true only after both the save and the issue reload succeed; until then Next retries
    /// the save with auto-redirect.
    /// </summary>
    private bool saveAsReadSuccess;

    public InformationPage()
    {
      InitializeComponent();
    }

    private InformationViewModel viewModel;

    public InformationPage(OfferMiniViewModel offerMiniViewModel, Issue issue, IssueItemInformation issueItemInformation, string personalNumber, PathwayStep pathwayStep, bool fromIssuePage)
    {
      InitializeComponent();

      // A non-null issueItemInformation marks the item as read before, and its EventDate replaces
      // the current time.
      bool alreadyRead = false;
      DateTime historicalEventDate = DateTime.Now;
      if (issueItemInformation != null)
      {
        alreadyRead = true;
        historicalEventDate = issueItemInformation.EventDate;
      }   
      
      // When issue is null, IssueID starts out null and is filled in from the save response.
      viewModel = new InformationViewModel(offerMiniViewModel, issue?.IssueID, alreadyRead, historicalEventDate, personalNumber, pathwayStep, fromIssuePage);

      viewModel.NextClickedCommand = new Command(
        async () =>
      {
        viewModel.NextIsBusy = true;

        if (!saveAsReadSuccess)
        {
          await SaveInformation(true);
        }
        else
        {
          // Both callbacks clear NextIsBusy, so the button is usable again whichever way the call
          // ends.
          await AppHelper.IssueItemDoneElegant(viewModel.IssueID.Value, this,
            () =>
            {
              viewModel.NextIsBusy = false;
            },
            () =>
            {
              viewModel.NextIsBusy = false;
            },
            false);
        }
      },
      () => { return viewModel.NextIsEnabled; });


      BindingContext = viewModel;
    }

    protected async override void OnAppearing()
    {
      base.OnAppearing();

      if (viewModel.AutoSaveOnAppear)
      {        
        // The flag is cleared before awaiting, so a later appearance of this page does not save a
        // second time.
        viewModel.AutoSaveOnAppear = false;
        await SaveInformation(false);
      }
      else
      {
        viewModel.NextIsEnabled = true;
      }

      titleViewGrid?.OnAppearing(null);
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();

      titleViewGrid?.OnDisappearing(null);
    }

    public async Task SaveInformation(bool autoRedirect)
    {
      // Next stays disabled during the request; a failure that keeps the page open re-enables it,
      // but the logged-out return below leaves it disabled.
      viewModel.NextIsEnabled = false;

      SaveInformationResponse saveInformationResponse = await ServiceClient.Post<SaveInformationResponse, SaveInformationRequest>("SaveInformationAsRead", viewModel.SaveInformationRequest);

      if (await ServiceClient.IsLoggedOut(saveInformationResponse))
      {
        return;
      }

      if (!ServiceClient.IsOk(saveInformationResponse))
      {
        viewModel.NextIsBusy = false;

        // For GivenOfferNotPossible the modal is closed after the error is shown; any other error
        // keeps the page open so the user can retry.
        if (saveInformationResponse.Result.ResultCode == "GivenOfferNotPossible")
        {        
          await ServiceClient.HandleGeneralError(saveInformationResponse.Result, null);

          await this.Navigation.PopModalAsync();
        }
        else
        {
          viewModel.NextIsEnabled = true;
          await ServiceClient.HandleGeneralError(saveInformationResponse.Result, null);
        }

        return;
      }

      AppHelper.GivenOfferMaybeUsed(viewModel.SaveInformationRequest.IssueID, viewModel.SaveInformationRequest.GivenOfferID);

      // The IDs from the response replace the view model's, and IssueID.Value below depends on
      // this.
      viewModel.IssueID = saveInformationResponse.IssueID;
      viewModel.IssueItemID = saveInformationResponse.IssueItemID.ToString();

      GetIssueResponse getIssueResponse = await App.Current.IssueManager.GetIssueResponse(viewModel.IssueID.Value);

      if (await ServiceClient.IsLoggedOut(getIssueResponse))
      {
        return;
      }

      if (!ServiceClient.IsOk(getIssueResponse))
      {
        viewModel.NextIsBusy = false;
        viewModel.NextIsEnabled = true;
        await ServiceClient.HandleGeneralError(getIssueResponse.Result, null);
        return;
      }

      viewModel.NextIsEnabled = true;
      saveAsReadSuccess = true;

      int issuePageIndex = AppHelper.NavigationStackIssuePageIndex(this);
      
      // Only when the issue page is at the bottom of the stack: it is redrawn, then every page
      // between it and the top is removed. For example, [issue, A, B, this] loses A and then B,
      // leaving [issue, this].
      if (issuePageIndex == 0)
      {
        IRedrawablePage issuePage = (IRedrawablePage)this.Navigation.NavigationStack[issuePageIndex];
        issuePage.Redraw();

        while (this.Navigation.NavigationStack.Count > 2)
        {
          this.Navigation.RemovePage(this.Navigation.NavigationStack[1]);
        }
      }

      if (autoRedirect)
      {
        await AppHelper.IssueItemDoneElegant(viewModel.IssueID.Value, this,
          () =>
          {
            viewModel.NextIsBusy = false;
          },
          () =>
          {
            viewModel.NextIsBusy = false;
          },
          false);
      }      
    }
    
    async void BackButton_Clicked(object sender, EventArgs e)
    {
      await NavigateBack();
    }

    async void MarkdownView_MarkdownLoaded(System.Object sender, System.EventArgs e)
    {
      await markdownView.MakeAppear();
    }

    private async Task NavigateBack()
    {
      // Setting busy before popping stops a repeated tap from popping twice.
      if (viewModel.NextIsBusy) return;

      if (viewModel.UseBackButton)
      {
        viewModel.NextIsBusy = true;
        await this.Navigation.PopAsync(true);
      }
      else
      {
        viewModel.NextIsBusy = true;
        await this.Navigation.PopModalAsync(true);
      }
    }

    protected override bool OnBackButtonPressed()
    {
      Device.BeginInvokeOnMainThread(async () =>
      {
        await NavigateBack();
      });

      // Returning true stops the default back handling. The override cannot await, so navigation
      // is queued on the main thread instead.
      return true;
    }
  }
}
