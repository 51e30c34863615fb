using System.Collections.Generic;
using MvvmHelpers;

namespace App2.ViewModels
{
    /// <summary>
    /// The login methods offered in the popup and the one the user picked; null when the popup was
    /// closed without a choice.
    /// </summary>
    public class LoginMethodPopupViewModel : BaseViewModel
    {
        public List<LoginMethod> LoginMethodList => App.Current.AuthenticationServiceManager.LoginMethodList;

        public LoginMethod SelectedLoginMethod { get; set; }
    }
}
