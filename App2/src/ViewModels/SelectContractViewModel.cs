/*
 * Lists every contract IssueManager holds, newest signing first, and opens one through
 * SelectContractCommand. The command is guarded by IsBusy. It fetches the contract with a new
 * ContractManager, then either pushes ContractPage with that same manager or shows the general
 * error.
 */
using System.Collections.Generic;
using System.Linq;
using App2.Managers;
using App2.Views;
using MvvmHelpers;
using Xamarin.Forms;

namespace App2.ViewModels
{
    /// <summary>
    /// The resident's signed consents, newest first; choosing one fetches its contract and opens
    /// it read-only.
    /// </summary>
    public class SelectContractViewModel : BaseViewModel
    {
        readonly INavigation navigation;

        public SelectContractViewModel(INavigation navigation)
        {
            this.navigation = navigation;

            // With descending order, a null SignedByResidentTimestamp sorts below any date, so
            // unsigned contracts come last.
            SelectContractItemViewModelList = App.Current.IssueManager.AllContractsList
                .OrderByDescending(m => m.SignedByResidentTimestamp)
                .Select(m => new SelectContractItemViewModel { IssueItemContract = m })
                .ToList();
            // Only the final row is marked; an empty list marks none.
            if (SelectContractItemViewModelList.Any())
                SelectContractItemViewModelList.Last().IsLastItem = true;

            SelectContractCommand = new Command<SelectContractItemViewModel>(async item =>
            {
                if (IsBusy)
                    return;
                IsBusy = true;
                item.ActivityIndicatorIsOn = true;

                // A missing ProductID is sent as 0.
                var contractManager = new ContractManager
                {
                    ContractInfo = new ContractInfo { ProductID = item.IssueItemContract.ProductID.GetValueOrDefault() }
                };
                var resp = await contractManager.GetContractResponse();
                if (await ServiceClient.IsLoggedOut(resp))
                    return;

                if (ServiceClient.IsOk(resp))
                    await navigation.PushAsync(new ContractPage(item.IssueItemContract, contractManager));
                else
                    await ServiceClient.HandleGeneralError(resp.Result);

                // Reached after both the push and the error path, so another contract can be
                // chosen afterwards.
                item.ActivityIndicatorIsOn = false;
                IsBusy = false;
            });
        }

        public List<SelectContractItemViewModel> SelectContractItemViewModelList { get; }

        public Command<SelectContractItemViewModel> SelectContractCommand { get; }
    }
}
