/*
 * Creates the contract page with the layout declared in its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using App2.ViewModels;
using App2.Helpers;
using Xamarin.Essentials;

namespace App2.Views
{
    public partial class ContractPage : ContentPage
    {
        public ContractPage()
        {
            // Loads the XAML so its named elements exist.
            InitializeComponent();
        }
    }
}
