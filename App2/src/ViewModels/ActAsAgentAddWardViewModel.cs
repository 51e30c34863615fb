/*
 * Holds view state in which only InProgress raises PropertyChanged, so bindings refresh for it
 * alone. The other values are plain properties, and SessionViewModel reads the app-wide instance.
 */
using System.Collections.Generic;
using _WELVOTRO.MobileCommon;
using MvvmHelpers;

namespace App2.ViewModels
{
    public class ActAsAgentAddWardViewModel : BaseViewModel
    {
        bool inProgress = false;

        public ActAsAgentAddWardViewModel()
        {
            RelationsHasChanged = false;
        }

        public SessionViewModel SessionViewModel => App.Current.SessionViewModel;

        public bool InProgress
        {
            get { return inProgress; }
            set { inProgress = value; OnPropertyChanged(); }
        }

        public bool RelationsHasChanged { get; set; }

        public List<ResidentProfileRelation> UpdatedRelationList { get; set; }

        public string SwitchToPnr { get; set; }
    }
}
