/*
 * Displays one video connection by forwarding every property to a view model that is also the
 * binding context, so all display state lives in that view model. The second constructor also
 * hands a stream container to the embedded stream view. A callback given at construction runs when
 * the unpin element is tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using App2.ViewModels;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoConnectionView : ContentView
    {
        /// <summary>
        /// Set once in either constructor; every property reads or writes through this instance.
        /// </summary>
        readonly VideoConnectionViewModel _videoConnectionViewModel;
        /// <summary>
        /// May be null, in which case tapping unpin does nothing.
        /// </summary>
        Action _unPinAction;

        public bool IsConnectionGhost => _videoConnectionViewModel.IsConnectionGhost;

        public bool IsHiddenGhost
        {
            get => _videoConnectionViewModel.IsHiddenGhost;
            set => _videoConnectionViewModel.IsHiddenGhost = value;
        }

        public bool IsThumbnail
        {
            get => _videoConnectionViewModel.IsThumbnail;
            set => _videoConnectionViewModel.IsThumbnail = value;
        }

        public double ImageWidth
        {
            set => _videoConnectionViewModel.ImageWidth = value;
            get => _videoConnectionViewModel.ImageWidth;
        }

        public bool IsPinned
        {
            get => _videoConnectionViewModel.IsPinned;
            set => _videoConnectionViewModel.IsPinned = value;
        }

        public ViewLayout SelectedViewLayout
        {
            // Write-only: the layout is pushed into the view model and cannot be read back here.
            set => _videoConnectionViewModel.SelectedViewLayout = value;
        }

        public VideoConnectionView(VideoConnectionViewModel videoConnectionViewModel, Action unPinAction)
        {
            InitializeComponent();
            _videoConnectionViewModel = videoConnectionViewModel;
            _unPinAction = unPinAction;

            BindingContext = videoConnectionViewModel;
        }

        public VideoConnectionView(object streamContainer, VideoConnectionViewModel videoConnectionViewModel, Action unPinAction)
        {
            InitializeComponent();
            _videoConnectionViewModel = videoConnectionViewModel;
            _unPinAction = unPinAction;

            BindingContext = videoConnectionViewModel;
            // Must follow InitializeComponent, which creates videoStreamView.
            videoStreamView.StreamContainer = streamContainer;
        }

        public string ConnectionID => _videoConnectionViewModel.ConnectionID;

        public void ShowLongName(bool showLongName)
        {
            _videoConnectionViewModel.ShowLongName = showLongName;
        }
	
		private void UnPinTapped(object sender, EventArgs e)
		{
			// Only invokes the callback; pin state is left to that callback.
			_unPinAction?.Invoke();
		}
	
	}
}
