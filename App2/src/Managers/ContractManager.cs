using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.Contract;
using App2.ViewModels;

namespace App2.Managers
{
    /// <summary>
    /// Fetches and holds the contract text of a consent product, for showing and signing it.
    /// </summary>
    public class ContractManager
    {
        private Task<GetContractResponse> LoadTask { get; set; }

        public OfferMiniViewModel OfferMiniViewModel { get; set; }

        public PathwayStep PathwayStep { get; set; }

        public ContractInfo ContractInfo { get; set; }

        public ProductContract ProductContract { get; private set; }

        /// <summary>
        /// Starts fetching the contract in the background; GetContractResponse then waits for this
        /// fetch instead of making a new one. A failed fetch is made again.
        /// </summary>
        public void LoadProductContract()
        {
            if (LoadTask == null || (LoadTask.IsCompleted && !ServiceClient.IsOk(LoadTask.Result)))
                LoadTask = FetchProductContract();
        }

        public Task<GetContractResponse> GetContractResponse()
        {
            LoadProductContract();
            return LoadTask;
        }

        private async Task<GetContractResponse> FetchProductContract()
        {
            var request = new GetContractRequest { ProductID = ContractInfo.ProductID };
            var resp = await ServiceClient.Post<GetContractResponse, GetContractRequest>("GetContract", request);
            if (ServiceClient.IsOk(resp))
                ProductContract = resp.ProductContract;
            return resp;
        }
    }
}
