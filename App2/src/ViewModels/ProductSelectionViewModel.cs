using System.Collections.Generic;
using System.Linq;
using MvvmHelpers;
using Xamarin.Forms;
using _WELVOTRO.MobileCommon;
using App2.Helpers;

namespace App2.ViewModels
{
    /// <summary>
    /// A pathway step with several products: the step's text and one row per product. Choosing a
    /// row opens the step again with that product selected.
    /// </summary>
    public class ProductSelectionViewModel : BaseViewModel
    {
        private string introText;
        private bool isProductsVisible;
        private bool isOpening;

        public ProductSelectionViewModel(PathwayStep pathwayStep, Pathway pathway, Issue issue, string header, OfferMiniViewModel offerMiniViewModel, int? cameFromUnitID, INavigation nav)
        {
            PathwayStepName = pathwayStep.Header;
            IntroText = pathwayStep.Description ?? "";
            ProductList = pathwayStep.PathwayProductList.Select(m => new Product(m, cameFromUnitID)).ToList();

            SelectProductCommand = new Command<Product>(async (Product product) =>
            {
                // A second tap while a step is being opened is dropped, so only one page is pushed.
                if (isOpening)
                {
                    return;
                }
                isOpening = true;
                await nav.OpenPathwayStep(pathwayStep, pathway, issue, header, offerMiniViewModel, cameFromUnitID,
                    (busy, arg) => ((Product)arg).ActivityIndicatorIsOn = busy, product,
                    selectedProductID: product.PathwayProduct.ProductID);
                isOpening = false;
            });
        }

        public string PathwayStepName { get; }

        public string IntroText
        {
            get => introText;
            set => SetProperty(ref introText, value);
        }

        /// <summary>
        /// The products are shown once the step's text has appeared.
        /// </summary>
        public bool IsProductsVisible
        {
            get => isProductsVisible;
            set => SetProperty(ref isProductsVisible, value);
        }

        public List<Product> ProductList { get; }

        public Command<Product> SelectProductCommand { get; }
    }
}
