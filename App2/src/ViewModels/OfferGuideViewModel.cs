using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmHelpers;
using _WELVOTRO.MobileCommon;

namespace App2.ViewModels
{
    /// <summary>
    /// One level of the offer guide: the whole guide as the service sends it, and the items whose
    /// parent is this level. The guide is fetched when the level is made, and the items appear in
    /// AllItems when it arrives.
    /// </summary>
    public class OfferGuideViewModel : BaseViewModel
    {
        private readonly int? parentOfferGuideID;
        private string pageTitle;
        private string description;

        public OfferGuideViewModel(int? parentOfferGuideID, string title, string subtext)
        {
            this.parentOfferGuideID = parentOfferGuideID;
            PageTitle = title;
            Description = subtext;
            _ = LoadOfferGuide();
        }

        /// <summary>
        /// Only the first level has no parent.
        /// </summary>
        public bool IsFirstPage => parentOfferGuideID == null;

        public string PageTitle
        {
            get => pageTitle;
            set => SetProperty(ref pageTitle, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value, onChanged: () => OnPropertyChanged(nameof(IsDescriptionVisible)));
        }

        public bool IsDescriptionVisible => !string.IsNullOrWhiteSpace(Description);

        public List<OfferGuideItem> OfferGuideList { get; private set; } = new List<OfferGuideItem>();

        public ObservableRangeCollection<OfferGuideItem> AllItems { get; } = new ObservableRangeCollection<OfferGuideItem>();

        private async Task LoadOfferGuide()
        {
            var resp = await ServiceClient.Get<GetOfferGuideListResponse>("GetOfferGuideList");
            if (await ServiceClient.IsLoggedOut(resp))
            {
                return;
            }
            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp?.Result);
                return;
            }

            OfferGuideList = resp.OfferGuideList ?? new List<OfferGuideItem>();
            // A level opened from an item without a title of its own is named after that item.
            var parent = OfferGuideList.FirstOrDefault(m => parentOfferGuideID != null && m.OfferGuideID == parentOfferGuideID);
            if (string.IsNullOrWhiteSpace(PageTitle) && parent != null)
            {
                PageTitle = parent.OfferGuideText;
            }
            AllItems.ReplaceRange(OfferGuideList.Where(m => m.ParentOfferGuideID == parentOfferGuideID));
        }
    }
}
