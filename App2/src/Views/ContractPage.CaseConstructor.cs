using App2.ViewModels;
using System;
using Xamarin.Forms;

namespace App2.Views
{
    // Not in the build (see "not yet in the build" in App2.csproj): an alternative ContractPage
    // constructor, moved here unchanged from ContractPage.xaml.cs. It builds its view model from
    // case, unit and patient ids, a ContractViewModel constructor that exists nowhere, and nothing
    // calls it; the pages open a contract with ContractPage(IssueItemContract, ContractManager)
    // in ContractPage.Signing.cs.
    public partial class ContractPage : ContentPage
    {
        public ContractPage(Guid caseId, Guid? unitId, string patientId)
        {
            // The view model is bound before the layout is built, so every binding created below
            // resolves against it immediately.
            BindingContext = new ContractViewModel(caseId, unitId, patientId);
            InitializeComponent();
        }
    }
}
