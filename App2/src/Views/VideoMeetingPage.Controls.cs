/*
 * Manages the video meeting page's interactive controls and the layout of the remote video tiles.
 * Sliding the chat panel in and out changes the status bar mode, and the back button and Close
 * share one guard so the page is popped once. Remote videos are ordered by the PriorityWeight of
 * their view models in videoConnectionViewModelList. GetVideoBoundaries splits them into main-area
 * tiles, an optional pinned tile and a horizontally scrolled thumbnail strip whose offset comes
 * from fakeScroll_Scrolled. A one-second timer refreshes the header text and asks openTokHandler
 * which videos to show, then writes the result back into the view models.
 */
using App2.Helpers;
using App2.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    public partial class VideoMeetingPage : ContentPage, INotifyPropertyChanged
    {
        private void ToggleCameraClicked(object sender, EventArgs e)
        {
            this.openTokHandler.SwapCamera();
        }

        /// <summary>
        /// Showing and hiding run in opposite orders. On show, the panel is activated, made visible
        /// and scrolled to the newest message before it slides in. On hide, it slides out before it
        /// is hidden and deactivated, so the panel stays visible for the whole animation.
        /// </summary>
        private async Task ChatVisibilitySet(bool isVisible)
        {
            if (isVisible)
            {
                await this.chatView.Activate();
                this.chatGrid.IsVisible = true;
                await this.chatView.MessageListScrollTo(ScrollToPosition.End, false);
                // Slides the panel from its off-screen position at x = ScreenWidth to x = 0 over
                // 350 ms. LayoutTo only moves the element until the next layout pass, so the next
                // statement stores the same rectangle as the AbsoluteLayout bounds to keep it
                // there.
                await this.chatGrid.LayoutTo(new Rectangle(0, 0, App.Current.ScreenWidth, this.screenHeight), 350);
                AbsoluteLayout.SetLayoutBounds(this.chatGrid, new Rectangle(0, 0,
                            App.Current.ScreenWidth, this.screenHeight));
                App.Current.StatusBarModeSet(StatusBarMode.Default);
            }
            else
            {
                // Moves the panel one screen width to the right, fully off-screen, which is also
                // the start position the show branch animates from.
                await this.chatGrid.LayoutTo(new Rectangle(App.Current.ScreenWidth, 0, App.Current.ScreenWidth, this.screenHeight), 350);
                AbsoluteLayout.SetLayoutBounds(this.chatGrid, new Rectangle(App.Current.ScreenWidth, 0,
                                App.Current.ScreenWidth, this.screenHeight));
                this.chatGrid.IsVisible = false;
                this.chatView.DeActivate();
                App.Current.StatusBarModeSet(StatusBarMode.Video);
            }
            // Raised after either branch so that bindings re-read these two properties once the
            // chat panel has changed state.
            this.OnPropertyChanged(nameof(MyVideoIsVisible));
            this.OnPropertyChanged(nameof(HeaderIsVisible));
        }

        /// <summary>
        /// Builds the chat view for chatViewModel and places it in chatViewContainer.
        /// ChatVisibilitySet calls chatView directly, so this must run before the chat is first
        /// toggled.
        /// </summary>
        private void ChatInit()
        {
            this.chatView = new ChatView(this.chatViewModel, true, false, adjustForKeyboardChangesOnAndroid: true, false, null);
            this.chatViewContainer.Children.Add(this.chatView);
        }

        /// <summary>
        /// Toggles the chat panel. Closing is always allowed, but opening is refused when
        /// ChatViewModel.ChatExists is false.
        /// </summary>
        private async void ChatClicked(object sender, EventArgs e)
        {
            if (this.chatGrid.IsVisible)
            {
                await this.ChatVisibilitySet(false);
            }
            else
            {
                if (!ChatViewModel.ChatExists)
                {
                    return;
                }
                await this.ChatVisibilitySet(true);
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press. The real work is asynchronous, so it is
        /// queued on the main thread: an open chat panel is closed first, and only a second press
        /// closes the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (this.chatGrid.IsVisible)
                {
                    await this.ChatVisibilitySet(false);
                }
                else
                {
                    await this.Close();
                }
            });
            return true;
        }

        /// <summary>
        /// isClosing is set before the awaited pop and is never cleared here. Repeated back presses
        /// or other callers therefore cannot pop the navigation stack twice.
        /// </summary>
        private async Task Close()
        {
            if (this.isClosing)
            {
                return;
            }
            else
            {
                this.isClosing = true;
            }
            await this.Navigation.PopAsync();
            // Once the page is gone, the status bar returns to the session mode while the agent
            // state is active and to the default mode otherwise.
            App.Current.StatusBarModeSet(App.Current.SessionViewModel.AgentStateIsActive ? StatusBarMode.Session : StatusBarMode.Default);
        }

        /// <summary>
        /// Declared on the page in addition to the event inherited from ContentPage. The override
        /// below raises both, so subscribers to either one get every notification.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The event's ScrollX is negated so that the thumbnails move left as the user scrolls
        /// right. For example, ScrollX 60 gives scrollXOffset -60, and every thumbnail shifts 60
        /// units left.
        /// </summary>
        private void fakeScroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            this.scrollXOffset = - e.ScrollX;
            // Only thumbnails are repositioned. Their index i follows the priority-descending
            // order from GetVideoConnectionList, so each one keeps its slot in the strip.
            var list = this.GetVideoConnectionList().Where(x => x.IsThumbnail).ToList();
            int i = 0;
            foreach (VideoConnectionView videoConnectionView in list)
            {
                AbsPosSize position = this.ThumbnailBoundariesGet(i);
                AbsoluteLayout.SetLayoutBounds(videoConnectionView, new Rectangle(position.X, position.Y, position.Width, position.Height));
                i += 1;
            }
        }

        /// <summary>
        /// Returns the remote video views that are not hidden ghosts, ordered by descending
        /// PriorityWeight. Each view is matched to its view model by both ConnectionID and ghost
        /// flag. First throws if a view has no matching view model, so every view added to
        /// remoteVideoContainer needs one in videoConnectionViewModelList.
        /// </summary>
        private List<VideoConnectionView> GetVideoConnectionList()
        {
            return this.remoteVideoContainer.Children.OfType<VideoConnectionView>().Where(m => !m.IsHiddenGhost)
                .OrderByDescending(x => this.videoConnectionViewModelList.First(y => y.ConnectionID == x.ConnectionID 
                && y.IsConnectionGhost == x.IsConnectionGhost)
                .PriorityWeight).ToList();
        }
        
        /// <summary>
        /// Slot i of the thumbnail strip is thumbnailWidth wide, with the margin taken off each
        /// side. For example, with thumbnailWidth 120, VideoMargin 4 and scrollXOffset -60, slot 2
        /// gives x = -60 + 4 + 240 = 184, width 112 and height ThumbnailHeight - 8.
        /// </summary>
        private AbsPosSize ThumbnailBoundariesGet(int i)
        {
            double width = this.thumbnailWidth - (2 * VideoMargin);
            double height = ThumbnailHeight - (2 * VideoMargin);
            return new AbsPosSize(this.scrollXOffset + VideoMargin + i * this.thumbnailWidth, VideoMargin, width, height);
        }

        /// <summary>
        /// The local flag is flipped first, and the new value is then sent through openTokHandler.
        /// </summary>
        private void ToggleRaisedHand()
        {
            this.RaisedHand = !this.RaisedHand;
            this.openTokHandler.SetRaisedHandStatus(this.RaisedHand);
        }

        /// <summary>
        /// Gets or creates the view model keyed by the pair of connectionID and isConnectionGhost,
        /// so a ghost and a non-ghost entry can exist for the same ID. The lookup, the add and the
        /// optional updates all happen under the list lock. A null openTokenConnectionData or
        /// isScreenSharing leaves that field unchanged.
        /// </summary>
        private VideoConnectionViewModel GetVideoConnectionViewModel(string connectionID, OpenTokenConnectionData openTokenConnectionData = null, bool isConnectionGhost = false, bool? isScreenSharing = null)
        {
            VideoConnectionViewModel videoConnectionViewModel;
            lock (this.videoConnectionViewModelList)
            {
                videoConnectionViewModel = this.videoConnectionViewModelList.FirstOrDefault(X => X.ConnectionID == connectionID && X.IsConnectionGhost == isConnectionGhost);
                if (videoConnectionViewModel == null)
                {
                    videoConnectionViewModel = new VideoConnectionViewModel(connectionID, isConnectionGhost);
                    this.videoConnectionViewModelList.Add(videoConnectionViewModel);
                }
                if (openTokenConnectionData != null)
                {
                    videoConnectionViewModel.UpdateOpenTokenConnectionData(openTokenConnectionData);
                }
                if (isScreenSharing != null)
                {
                    videoConnectionViewModel.IsScreenSharing = isScreenSharing.Value;
                }
            }
            return videoConnectionViewModel;
        }

        /// <summary>
        /// Only PriorityWeight changes are handled, and a full relayout runs only when the change
        /// can move a video between the main area and the thumbnail strip. The lookups use the
        /// non-ghost view model for each view's ConnectionID, creating one if none exists.
        /// </summary>
        private void OnVideoConnectionViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VideoConnectionViewModel.PriorityWeight))
            {
                VideoConnectionViewModel videoConnectionViewModel = (VideoConnectionViewModel)sender;
                List<VideoConnectionViewModel> videoConnectionViewModelListSmall = this.remoteVideoContainer.Children.OfType<VideoConnectionView>().Where(m => !m.IsHiddenGhost && !m.IsThumbnail).Select(x => this.GetVideoConnectionViewModel(x.ConnectionID)).ToList();
                List<VideoConnectionViewModel> videoConnectionViewModelListThumbs = this.remoteVideoContainer.Children.OfType<VideoConnectionView>().Where(m => !m.IsHiddenGhost && m.IsThumbnail).Select(x => this.GetVideoConnectionViewModel(x.ConnectionID)).ToList();
                // If the changed video is in the main area, a relayout is needed when any
                // thumbnail now outweighs it. Otherwise, a relayout is needed when any main tile
                // now weighs less than it. For example, with main weights 5 and 3, a thumbnail
                // rising to 4 triggers a relayout because 3 < 4.
                bool relayout = videoConnectionViewModelListSmall.Any(m => m.ConnectionID == videoConnectionViewModel.ConnectionID) ? videoConnectionViewModelListThumbs.Any(m => m.PriorityWeight > videoConnectionViewModel.PriorityWeight) : videoConnectionViewModelListSmall.Any(m => m.PriorityWeight < videoConnectionViewModel.PriorityWeight);
                if (relayout)
                {
                    this.LayoutRemoteVideos();
                }
            }
        }

        private void StartTimer()
        {
            this.timer = new System.Timers.Timer(1000); // 1000 ms = 1 second
            timer.Elapsed += OnTimedEvent;
            timer.AutoReset = true; // Keep triggering
            timer.Enabled = true;   // Enable the timer
        }

        /// <summary>
        /// The timer is stopped and disposed but not set to null. OnTimedEvent therefore relies on
        /// catching the exception thrown when Enabled is set on a disposed timer.
        /// </summary>
        private void StopTimer()
        {
            if (this.timer == null)
            {
                return;
            }
            this.timer.Stop();
            this.timer.Dispose();
        }

        /// <summary>
        /// Elapsed fires on a thread-pool thread, so the work is moved to the main thread. The
        /// timer is disabled for the duration so that ticks cannot pile up while the body runs, and
        /// it is enabled again at the end. If disabling throws, for example after StopTimer has
        /// disposed the timer, the tick is abandoned.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (this.timer != null)
                    {
                        this.timer.Enabled = false;
                    }
                }
                catch 
                {
                   return; 
                }
                // The header is only refreshed while the page is open and the meeting has not
                // started. It shows a countdown from AppHelper.TimeTo when a start time is known
                // and still in the future, and a fixed waiting message otherwise.
                if (!this.IsClosed && !this.meetingStarted)
                {
                    this.HeaderText = this.meetingStartDateTime != null && meetingStartDateTime > DateTime.Now ? $"Mötet startar om {AppHelper.TimeTo(this.meetingStartDateTime.Value, false)}" : "Väntar på att andra deltagare ska ansluta...";
                }

                if (Device.RuntimePlatform == Device.iOS) //As on 2024-10-17 the NextStreamInQueue-concept does not seem to be required for Android
                {
                    try
                    {
                        this.openTokHandler.SubscribeToNextStreamInQueue();
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    // Ghost entries are excluded. Each real connection is ranked by
                    // PriorityWeightExclIsShowingVideo, and the handler returns the IDs whose
                    // video is on. Every non-ghost view model then has IsShowingVideo set from
                    // whether its ID is in that list. Exceptions are swallowed so that the timer
                    // is still re-enabled below.
                    List<ConnectionPriority> connectionList = this.videoConnectionViewModelList.Where(x => x.IsConnectionGhost == false).Select(x => new ConnectionPriority(x.ConnectionID, x.PriorityWeightExclIsShowingVideo)).ToList();
                    if (connectionList.Count > 0)
                    {
                        List<string> showingClientVideosServer = this.openTokHandler.TurnVideosOnOrOffBasedOnPrio(connectionList);
                        foreach (VideoConnectionViewModel videoConnectionViewModel in this.videoConnectionViewModelList.Where(x => x.IsConnectionGhost == false))
                        {
                            videoConnectionViewModel.IsShowingVideo = showingClientVideosServer.Contains(videoConnectionViewModel.ConnectionID);
                        }
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    if (this.timer != null)
                    {
                        this.timer.Enabled = true;
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// isOpeningPopUp ignores repeated taps only while the popup is being pushed, and it is
        /// cleared as soon as the push completes. The wait handle is set when the popup disappears.
        /// The wait runs on the thread pool so the UI thread stays free, and the chosen option is
        /// read only after the popup has closed.
        /// </summary>
        private async void PopUpMenuClicked(object sender, EventArgs e)
        {
            if (this.isOpeningPopUp)
            {
                return;
            }

            this.isOpeningPopUp = true;
            EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            VideoOptionsPopupViewModel videoOptionsPopupViewModel = new VideoOptionsPopupViewModel(this.RaisedHand, this.selectedViewLayout);
            Rg.Plugins.Popup.Pages.PopupPage page = new VideoOptionsPopupPage(videoOptionsPopupViewModel);
            page.Disappearing += (sender2, e2) =>
            {
                waitHandle.Set();
            };
            await PopupNavigation.Instance.PushAsync(page, true);
            this.isOpeningPopUp = false;
            await Task.Run(() => waitHandle.WaitOne());
            // A raised-hand toggle takes precedence. A layout choice is applied only when the hand
            // was not toggled.
            if (videoOptionsPopupViewModel.ToggleRaisedHand)
            {
                this.ToggleRaisedHand();
            }
            else if (videoOptionsPopupViewModel.SelectedViewLayout != null)
            {
                this.selectedViewLayout = videoOptionsPopupViewModel.SelectedViewLayout.Value;
                // The new layout is pushed to every VideoConnectionView, hidden ghosts included,
                // before the tiles are laid out again.
                this.remoteVideoContainer.Children.OfType<VideoConnectionView>().ToList().ForEach(m => m.SelectedViewLayout = this.selectedViewLayout);
                this.LayoutRemoteVideos();
            }
        }

        /// <summary>
        /// Returns the main-tile rectangles, the pinned rectangle or null, and the thumbnail
        /// rectangles. noOfThumbnails actually counts main-area tiles: one in the One and Double
        /// layouts and up to seven otherwise. Any videos beyond that go to the strip, and when the
        /// strip exists it takes ThumbnailHeight off the top. For example, 9 videos in the
        /// multi-tile layout give 7 main tiles below the strip and 2 thumbnail slots.
        /// </summary>
        private (List<AbsPosSize>, AbsPosSize, List<AbsPosSize>) GetVideoBoundaries(int noOfVideosExclPinned, bool isThereAPinnedVideo)
        {
            double margin = VideoMargin;
            double x = 0D;

            double noOfThumbnails;
            if (this.selectedViewLayout == ViewLayout.One)
            {
                noOfThumbnails = Math.Min(1, noOfVideosExclPinned);
            }
            else if (this.selectedViewLayout == ViewLayout.Double)
            {
                noOfThumbnails = Math.Min(1, noOfVideosExclPinned);
            }
            else
            {
                noOfThumbnails = Math.Min(7, noOfVideosExclPinned);
            }
            double y = noOfThumbnails < noOfVideosExclPinned ? ThumbnailHeight : 0D;

            double width = App.Current.ScreenWidth;
            double height;
            List<AbsPosSize> absPosSizeListMain = new List<AbsPosSize>();
            AbsPosSize pinnedPos = null;

            height = this.UseableHeight - y;

            // In the Double layout the usable height is split in two, with the main tile in the
            // upper half and the pinned video in the lower half. Either half is left empty when
            // there is no video for it.
            if (this.selectedViewLayout == ViewLayout.Double)
            {
                double height2 = height / 2D;
                if (noOfThumbnails == 1)
                {
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + margin, width - 2 * margin, height2 - 2 * margin));
                }

                if (isThereAPinnedVideo)
                {
                    pinnedPos = new AbsPosSize(x + margin, y + height2 + margin, width - 2 * margin, height2 - 2 * margin);
                }
            }
            else if (noOfThumbnails != 0)
            {
                // Cells follow a two-column grid. An odd count gives its last cell the full width,
                // so 3 tiles form 2 + 1, 5 form 2 + 2 + 1 in thirds, and 7 form 2 + 2 + 2 + 1 in
                // quarters.
                if (noOfThumbnails == 1)
                {
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + margin, width - 2 * margin, height - 2 * margin));
                }
                else if (noOfThumbnails == 2)
                {
                    double height2 = height / 2D;
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + margin, width - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + height2 + margin, width - 2 * margin, height2 - 2 * margin));
                }
                else if (noOfThumbnails == 3)
                {
                    double height2 = height / 2D;
                    double width2 = width / 2D;
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(width2 + margin, y + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + height2 + margin, width - 2 * margin, height2 - 2 * margin));
                }
                else if (noOfThumbnails == 4)
                {
                    double height2 = height / 2D;
                    double width2 = width / 2D;
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(width2 + margin, y + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + height2 + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(width2 + margin, y + height2 + margin, width2 - 2 * margin, height2 - 2 * margin));
                }
                else if (noOfThumbnails == 5)
                {
                    double height2 = height / 3D;
                    double width2 = width / 2D;
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(width2 + margin, y + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + height2 + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(width2 + margin, y + height2 + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + 2 * height2 + margin, width - 2 * margin, height2 - 2 * margin));
                }
                else if (noOfThumbnails == 6)
                {
                    double height2 = height / 3D;
                    double width2 = width / 2D;
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(width2 + margin, y + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + height2 + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(width2 + margin, y + height2 + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + 2 * height2 + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(width2 + margin, y + 2 * height2 + margin, width2 - 2 * margin, height2 - 2 * margin));
                }
                else
                {
                    double height2 = height / 4D;
                    double width2 = width / 2D;
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(width2 + margin, y + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + height2 + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(width2 + margin, y + height2 + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + 2 * height2 + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(width2 + margin, y + 2 * height2 + margin, width2 - 2 * margin, height2 - 2 * margin));
                    absPosSizeListMain.Add(new AbsPosSize(x + margin, y + 3 * height2 + margin, width - 2 * margin, height2 - 2 * margin));
                }
            }

            List<AbsPosSize> absPosSizeListThumbnails = new List<AbsPosSize>();
            // The thumbnails take the videos that did not fit in the main area. Their slots come
            // from ThumbnailBoundariesGet, so they include the current scroll offset.
            if (noOfThumbnails < noOfVideosExclPinned)
            {
                int noOfThumbnailsToShow = noOfVideosExclPinned - (int)noOfThumbnails;
                for (int i = 0; i < noOfThumbnailsToShow; i++)
                {
                    AbsPosSize position = this.ThumbnailBoundariesGet(i);
                    absPosSizeListThumbnails.Add(position);
                }
            }

            return (absPosSizeListMain, pinnedPos, absPosSizeListThumbnails);

        }

        /// <summary>
        /// Views are matched by ConnectionID alone, so every view with that ID, ghost or not, is
        /// pinned and all others are unpinned. IsPinned is written only when the value differs. A
        /// relayout always follows.
        /// </summary>
        private void PinConnection(string connectionID)
        {
            foreach (VideoConnectionView videoConnectionView in this.remoteVideoContainer.Children.OfType<VideoConnectionView>())
            {
                bool isPinned = videoConnectionView.ConnectionID == connectionID;
                if (videoConnectionView.IsPinned != isPinned)
                {
                    videoConnectionView.IsPinned = isPinned;
                }
            }
            this.LayoutRemoteVideos();
        }

        /// <summary>
        /// Clears IsPinned on every view, writing only where it is set, and then lays the videos
        /// out again.
        /// </summary>
        private void UnPin()
        {
            bool isPinned = false;
            foreach (VideoConnectionView videoConnectionView in this.remoteVideoContainer.Children.OfType<VideoConnectionView>())
            {
                if (videoConnectionView.IsPinned != isPinned)
                {
                    videoConnectionView.IsPinned = isPinned;
                }
            }
            this.LayoutRemoteVideos();
        }

        /// <summary>
        /// Hidden ghosts are ignored, so a pinned view that is a hidden ghost does not count.
        /// </summary>
        private bool IsThereAPinnedVideo()
        {
            return this.remoteVideoContainer.Children.OfType<VideoConnectionView>().Any(m => !m.IsHiddenGhost && m.IsPinned);
        }
    }
}
