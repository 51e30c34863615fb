using MvvmHelpers;

namespace App2.ViewModels
{
    /// <summary>
    /// The links of the responsible and the physical manufacturer shown on AuthorPage.
    /// </summary>
    public class AuthorViewModel : BaseViewModel
    {
        public string ResponsibleAuthor => "vardomrade.example";

        public string ResponsibleAuthorHyperLink => "https://vardomrade.example";

        public string PhysicalAuthor => "teknik.example";

        public string PhysicalAuthorHyperLink => "https://teknik.example";
    }
}
