using System;
using System.Collections.Generic;
using MvvmHelpers;
using Xamarin.Forms;
using _WELVOTRO.MobileCommon;

namespace App2.ViewModels
{
    /// <summary>
    /// State of the issues tab: the refresh command and spinner, whether the list has been loaded,
    /// the issues version it was loaded at, and the earlier issues not yet added to the screen.
    /// </summary>
    public class IssuesViewModel : BaseViewModel
    {
        private bool isWorking;
        private Command refreshCommand;

        public Command RefreshCommand
        {
            get => refreshCommand;
            set => SetProperty(ref refreshCommand, value);
        }

        /// <summary>
        /// Drives the list's pull-to-refresh spinner.
        /// </summary>
        public bool IsWorking
        {
            get => isWorking;
            set => SetProperty(ref isWorking, value);
        }

        public bool IsInitiated { get; set; }

        public DateTime? IssuesVersion { get; set; }

        public List<Issue> HiddenIssueList { get; set; } = new List<Issue>();
    }
}
