/*
 * Holds the state of the account-unregistration screen: a fixed title, a progress flag that
 * notifies bindings when set, and an IsProcessing flag that raises no notification.
 */
using System;
using MvvmHelpers;

namespace App2.ViewModels
{
    public class UnregisterViewModel : BaseViewModel
    {
        private bool _progressIsVisible = false;

        public UnregisterViewModel()
        {
        }

        public bool IsProcessing { get; set; }

        public String Title => "Avregistrera konto";

        public bool ProgressIsVisible
        {
            get => _progressIsVisible;
            set
            {
                _progressIsVisible = value;
                OnPropertyChanged(nameof(ProgressIsVisible));
            }
        }
    }
}
