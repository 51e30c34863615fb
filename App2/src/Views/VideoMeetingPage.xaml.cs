/*
 * Runs a video meeting screen. The constructor passes the session credentials and a local display
 * name to the platform IOpenTokHandler. The first OnAppearing sizes the layout, subscribes to the
 * handler's events and starts the session. Each connection or stream event adds or removes a
 * VideoConnectionView in remoteVideoContainer, paired with a transparent VideoConnectionDummyView
 * in fakeScrollContent that acts as its thumbnail tap target. After every add or remove,
 * LayoutRemoteVideos places the views as full tiles, a pinned tile or thumbnails, and raises the
 * computed empty-state properties that the XAML binds to. OnDisappearing unsubscribes and ends the
 * session, except while the chat grid is visible.
 */
using App2.ViewModels;
using FFImageLoading.Transformations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoMeetingPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays false until UpdateLayouts has placed the local preview, so MyVideoIsVisible keeps
        /// the preview hidden before it has real bounds.
        /// </summary>
        bool myVideoIsPositioned = false;
        /// <summary>
        /// Width of each dummy thumbnail tap target. ThumbnailHeight sets the dummy height and also
        /// the height of the fakeScroll strip.
        /// </summary>
        int thumbnailWidth = 120;
        public double ThumbnailHeight { get; } = 90;
        /// <summary>
        /// Subtracted on both sides of every tile when ImageWidth is derived in LayoutRemoteVideos.
        /// </summary>
        public double VideoMargin { get; } = 1;
        public double BottomActionBarHeight { get; } = 60;
        bool raisedHand = false;
        bool isOpeningPopUp = false;
        bool IsClosed = false;
        private bool videoOn = true;
        private bool micOn = true;
        List<VideoConnectionViewModel> videoConnectionViewModelList = new List<VideoConnectionViewModel>();
        readonly DateTime? meetingStartDateTime;
        /// <summary>
        /// Set to true by OpenTokHandler_OnSubscriberConnected and never reset in this class.
        /// </summary>
        bool meetingStarted = false;
        /// <summary>
        /// Guards the one-time setup in OnAppearing, so later appearances only restart the timer.
        /// </summary>
        bool IsInitiated = false;
        double screenHeight = 0;
        double imageWidth = 0;
        /// <summary>
        /// Only the Double layout enables tap-to-pin and the upper/lower empty-state pictures. The
        /// page starts in Gallery.
        /// </summary>
        private ViewLayout selectedViewLayout = ViewLayout.Gallery;
        ChatView chatView = null;
        ChatViewModel chatViewModel = null;
        private IOpenTokHandler openTokHandler;
        bool isClosing = false;
        System.Timers.Timer timer;
        double scrollXOffset = 0;

        public VideoMeetingPage()
        {//DESIGN
            InitializeComponent();
        }
        public VideoMeetingPage(string openTokAPIKey, string openTokSessionID, string openTokToken, DateTime? meetingStartDateTime, ChatViewModel chatViewModel)
        {//NOT DESIGN
            // BottomPadding is get-only, so the constructor is the only place it can be set. It is
            // at least 10 even when the safe area reports less. BindingContext is assigned before
            // InitializeComponent so the XAML bindings resolve against this page as they are
            // created.
            BottomPadding = Math.Max(10, App.Current.SafeBottomPadding);
            BindingContext = this;
            InitializeComponent();

            // Assigned through the property setter, so the page re-raises its own bindings
            // whenever the chat model changes.
            ChatViewModel = chatViewModel;

            // With WidthProportional, a width of 1 makes fakeScroll span the full width, while its
            // height stays an absolute ThumbnailHeight at the top-left corner.
            AbsoluteLayout.SetLayoutFlags(fakeScroll, AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(fakeScroll, new Rectangle(0, 0, 1, ThumbnailHeight));

            chatBoxView.BackgroundColor = Color.White;
            chatBoxView.Opacity = 0.7;

            this.meetingStartDateTime = meetingStartDateTime;
            openTokHandler = DependencyService.Get<IOpenTokHandler>();

            // Only credentials and the name are passed here. The session itself is not started
            // until InitNewSession runs in OnAppearing.
            string tempLocalDisplayName = AppHelper.FormatName(App.Current.ResidentProfile.FirstName, App.Current.ResidentProfile.LastName, App.Current.ResidentProfile.PersonalNumber, false);

            openTokHandler.SetData(openTokAPIKey, openTokSessionID, openTokToken, tempLocalDisplayName);
        }

        public double ImageWidth
        {
            get { return imageWidth; }
            set
            {
                imageWidth = value;
                OnPropertyChanged(nameof(ImageWidth));
            }
        }
        public bool MyVideoIsVisible
        {
            get
            {
                // Computed on read, so bindings only see a change when the page raises it: by name
                // in UpdateLayouts, or as a null-name refresh.
                return myVideoIsPositioned && !chatGrid.IsVisible;
            }
        }
        public bool HeaderIsVisible
        {
            get
            {
                // Hidden when any remote view that is not a hidden ghost exists, or when the chat
                // grid covers the screen.
                return !IsAnyoneElseConnected && !chatGrid.IsVisible;
            }
        }
        string headerText;
        public string HeaderText
        {
            get { return headerText; }
            set
            {
                headerText = value;
                OnPropertyChanged(nameof(HeaderText));
            }
        }



        public double BottomPadding { get; }
        private double UseableHeight { get; set; }


        public ChatViewModel ChatViewModel
        {
            get { return chatViewModel; }
            private set
            {
                chatViewModel = value;
                if (chatViewModel != null)
                {
                    // Each change in the chat model raises PropertyChanged with a null name.
                    // Bindings treat that as "re-read everything", so computed values such as
                    // HeaderIsVisible, which depend on chatGrid, get refreshed.
                    chatViewModel.PropertyChanged += (x, y) =>
                    {
                        OnPropertyChanged(null);
                    };
                }
                OnPropertyChanged(null);
            }
        }
        public bool RaisedHand
        {
            get { return raisedHand; }
            private set
            {
                raisedHand = value;
                OnPropertyChanged(nameof(RaisedHand));
            }
        }
        public bool VideoOn
        {
            get { return videoOn; }
            private set
            {
                videoOn = value;
                OnPropertyChanged(nameof(VideoOn));
            }
        }
        public bool MicOn
        {
            get { return micOn; }
            private set
            {
                micOn = value;
                OnPropertyChanged(nameof(MicOn));
            }
        }
        public bool IsAnyoneElseConnected
        {
            get
            {
                // Ghost views hidden by a matching stream view do not count, so a participant with
                // both a connection view and a stream view is counted once.
                return remoteVideoContainer.Children.OfType<VideoConnectionView>().Where(m => !m.IsHiddenGhost).Count() > 0;
            }
        }
        public bool HasThumbnails
        {
            get
            {
                return remoteVideoContainer.Children.OfType<VideoConnectionView>().Where(m => !m.IsHiddenGhost && m.IsThumbnail).Count() > 0;
            }
        }
        public bool ShowEmptyBackgroundPicBig
        {
            get
            {
                return selectedViewLayout != ViewLayout.Double && !IsAnyoneElseConnected;
            }
        }
        public bool ShowEmptyBackgroundPicUpper
        {
            get
            {
                if (selectedViewLayout == ViewLayout.Double)
                {
                    // In Double layout, the upper area is empty when every visible remote view is
                    // the pinned one, or when there are no views at all.
                    return remoteVideoContainer.Children.OfType<VideoConnectionView>().Where(m => !m.IsHiddenGhost && !m.IsPinned).Count() == 0;
                }
                return false;
            }
        }
        public bool ShowEmptyBackgroundPicLower
        {
            get
            {
                // The lower area in Double layout holds the pinned video, so it shows the empty
                // picture until something is pinned.
                return selectedViewLayout == ViewLayout.Double && !IsThereAPinnedVideo();
            }
        }
        public bool ShowEmptyInfoTextLower
        {
            get
            {
                // True when people are connected but none is pinned yet, which is the case where
                // tapping a view would pin it.
                return ShowEmptyBackgroundPicLower && IsAnyoneElseConnected;
            }
        }
        protected override void OnDisappearing()
        {
            StopTimer();
            // While the chat grid is visible, the whole teardown is skipped, and the session and
            // all event subscriptions stay alive. Only the timer is stopped.
            if (!chatGrid.IsVisible)
            {
                ClearVideos();
                openTokHandler.OnSubscriberConnected -= OpenTokHandler_OnSubscriberConnected;
                openTokHandler.OnSessionEnded -= OpenTokHandler_OnSessionEnded;
                openTokHandler.OnNewStream -= OpenTokHandler_OnNewStream;
                openTokHandler.OnDropStream -= OpenTokHandler_OnDropStream;
                openTokHandler.OnNewConnection -= OpenTokHandler_OnNewConnection;
                openTokHandler.OnDropConnection -= OpenTokHandler_OnDropConnection;
                openTokHandler.OnRaisedHand -= OpenTokHandler_OnRaisedHand;
                openTokHandler.OnAudioInfo -= OpenTokHandler_OnAudioInfo;
                openTokHandler.OnForceMute -= OpenTokHandler_OnForceMute;
                openTokHandler.EndSession();
                chatView.DeActivate();
                IsClosed = true;
            }
            base.OnDisappearing();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!IsInitiated)
            {
                IsInitiated = true;
                // Must run before any remote view is added, because AddVideoConnectionView sizes
                // new views with UseableHeight, which is computed here.
                UpdateLayouts();

                App.Current.StatusBarModeSet(StatusBarMode.Video);


                // The local preview container is registered before InitNewSession, so the session
                // starts with a place to render the local stream.
                openTokHandler.SetLocalStreamContainer(myVideoStreamView.StreamContainer);
                
                // Handlers are attached before InitNewSession, so no event raised while the
                // session starts is missed.
                openTokHandler.OnSubscriberConnected += OpenTokHandler_OnSubscriberConnected;
                openTokHandler.OnSessionEnded += OpenTokHandler_OnSessionEnded;
                openTokHandler.OnNewStream += OpenTokHandler_OnNewStream;
                openTokHandler.OnDropStream += OpenTokHandler_OnDropStream;
                openTokHandler.OnNewConnection += OpenTokHandler_OnNewConnection;
                openTokHandler.OnDropConnection += OpenTokHandler_OnDropConnection;
                openTokHandler.OnRaisedHand += OpenTokHandler_OnRaisedHand;
                openTokHandler.OnAudioInfo += OpenTokHandler_OnAudioInfo;
                openTokHandler.OnForceMute += OpenTokHandler_OnForceMute;
                
                openTokHandler.InitNewSession();
                ChatInit();
            }
            // Runs on every appearance, matching the StopTimer call in every OnDisappearing.
            StartTimer();
        }

        private void UpdateLayouts()
        {
            // Example: topGrid height 800, SafeTopPadding 40, action bar 60 and BottomPadding 10
            // give UseableHeight 690. That makes the preview floor(138) = 138 high, and on a
            // 400-wide screen floor(80) = 80 wide.
            screenHeight = topGrid.Height;
            UseableHeight = screenHeight - (App.Current.SafeTopPadding + BottomActionBarHeight + BottomPadding);
            ImageWidth = 0.7 * App.Current.ScreenWidth;
            double height = Math.Floor(0.2 * UseableHeight);
            double width = Math.Floor(0.2 * App.Current.ScreenWidth);
            double marginSide = 3;
            double marginBottom = 4;
            // The preview is anchored in the bottom-right corner of the usable area. With the
            // numbers above, X = 400 - (80 + 3 + 1) = 316 and Y = 40 + 690 - (138 + 4 + 1) = 587.
            AbsoluteLayout.SetLayoutBounds(myVideoGrid, new Rectangle(App.Current.ScreenWidth - (width + marginSide + VideoMargin), App.Current.SafeTopPadding + UseableHeight - (height + marginBottom + VideoMargin), width, height));
            myVideoIsPositioned = true;
            OnPropertyChanged(nameof(MyVideoIsVisible));

            AbsoluteLayout.SetLayoutBounds(remoteVideoContainer, new Rectangle(0, App.Current.SafeTopPadding, (double)App.Current.ScreenWidth, UseableHeight));
            AbsoluteLayout.SetLayoutBounds(fakeScroll, new Rectangle(0, 0, 1, ThumbnailHeight));
            // The chat grid gets full-screen size but starts at X = ScreenWidth, just off the
            // right edge.
            AbsoluteLayout.SetLayoutBounds(chatGrid, new Rectangle(App.Current.ScreenWidth, 0, App.Current.ScreenWidth, screenHeight));
        }
        private void OpenTokHandler_OnDropConnection(object sender, EventArgs e)
        {
            VideoConnectionEventArgs args = (VideoConnectionEventArgs)e;
            // A dropped connection removes the ghost view (the one flagged IsConnectionGhost) for
            // that ID. Stream drops remove the other kind.
            RemoveVideoConnectionView(args.ConnectionID, true);
            OnPropertyChanged(nameof(IsAnyoneElseConnected));
            OnPropertyChanged(nameof(HeaderIsVisible));
        }
        private void OpenTokHandler_OnNewConnection(object sender, EventArgs e)
        {
            VideoConnectionEventArgs args = (VideoConnectionEventArgs)e;
            AddVideoConnectionView(args);
            OnPropertyChanged(nameof(IsAnyoneElseConnected));
            OnPropertyChanged(nameof(HeaderIsVisible));
        }
        private void OpenTokHandler_OnSessionEnded()
        {
            // Sets a fixed header message, removes every remote view and dummy, then refreshes all
            // bindings at once.
            HeaderText = "Anslutningen avslutades";
            ClearVideos();
            OnPropertyChanged(null);
        }
        private void OpenTokHandler_OnRaisedHand(object sender, EventArgs e)
        {
            RaisedHandEventArgs args = (RaisedHandEventArgs)e;
            var vcvm = GetVideoConnectionViewModel(args.ConnectionID);
            // The flag is set on the per-connection view model found by connection ID, so the
            // matching tile can react to it.
            vcvm.RaisedHand = args.RaisedHand;
        }
        private void OpenTokHandler_OnAudioInfo(object sender, EventArgs e)
        {
            AudioInfoEventArgs args = (AudioInfoEventArgs)e;
            var vcvm = GetVideoConnectionViewModel(args.ConnectionID);
            vcvm.UpdateAudioInfo(args.IsSpeaking, args.HasAudio);
        }
        private void OpenTokHandler_OnForceMute(object sender, EventArgs e)
        {
            // A forced mute sets MicOn to false, which updates the bound mic state.
            MicOn = false;
        }
        private void ClearVideos()
        {
            // A snapshot list is taken first, because removing from Children while enumerating it
            // would change the collection during enumeration.
            List<VideoConnectionView> remoteVideoList = remoteVideoContainer.Children.OfType<VideoConnectionView>().ToList();
            for (int i = 0; i < remoteVideoList.Count(); i++)
            {
                remoteVideoContainer.Children.Remove(remoteVideoList.ElementAt(i));
            }
            fakeScrollContent.Children.Clear();
        }
        private void OpenTokHandler_OnSubscriberConnected()
        {
            meetingStarted = true;
        }
        private void OpenTokHandler_OnDropStream(object sender, EventArgs e)
        {
            VideoConnectionEventArgs args = (VideoConnectionEventArgs)e;
            // A dropped stream removes the non-ghost view for that connection. Any ghost with the
            // same ID is then revealed in RemoveVideoConnectionView.
            RemoveVideoConnectionView(args.ConnectionID, false);
        }
        private void RemoveVideoConnectionView(string connectionID, bool isConnectionGhost)
        {
            VideoConnectionView vcv = null;
            // Only views whose ghost flag matches the requested kind are searched, so a stream
            // view and a ghost that share a connection ID are never confused.
            foreach (VideoConnectionView vcv2 in remoteVideoContainer.Children.OfType<VideoConnectionView>().Where(m => m.IsConnectionGhost == isConnectionGhost))
            {
                if (vcv2.ConnectionID == connectionID)
                {
                    vcv = vcv2;
                    break;
                }
            }
            if (vcv != null)
            {
                remoteVideoContainer.Children.Remove(vcv);
                VideoConnectionDummyView dummy = GetDummyForConnectionID(connectionID, isConnectionGhost);
                if(dummy != null)
                {
                    fakeScrollContent.Children.Remove(dummy);
                }
                // Un-hiding only clears the IsHiddenGhost flags. Actual visibility and position
                // are set by the LayoutRemoteVideos call below.
                if (!isConnectionGhost)
                {
                    //Minska chansen att en nättappning leder till ett utan namn kvar i samtalet. 
                    VideoConnectionView vcvGhost = remoteVideoContainer.Children.OfType<VideoConnectionView>().FirstOrDefault(m => m.IsConnectionGhost == true && m.ConnectionID == connectionID);
                    if(vcvGhost != null)
                    {
                        vcvGhost.IsHiddenGhost = false;
                        VideoConnectionDummyView dummyGhost = GetDummyForConnectionID(connectionID, true);
                        if(dummyGhost != null)
                        {
                            dummyGhost.IsHiddenGhost = false;
                        }
                    }
                }
            }
            // Runs even when no view matched, so the layout and the empty-state bindings are
            // recomputed after every drop event.
            LayoutRemoteVideos();
        }
        private VideoConnectionDummyView GetDummyForConnectionID(string connectionID, bool isConnectionGhost)
        {
            for (int i = 0; i < fakeScrollContent.Children.Count; i++)
            {
                // The cast assumes every child of fakeScrollContent is a VideoConnectionDummyView.
                // Any other child type would throw InvalidCastException. The first match on both
                // ID and ghost flag wins, and null is returned when none matches.
                VideoConnectionDummyView dummy = (VideoConnectionDummyView)fakeScrollContent.Children.ElementAt(i);
                if (dummy.ConnectionID == connectionID && dummy.IsConnectionGhost == isConnectionGhost)
                {
                    return dummy;
                }
            }
            return null;
        }
        private void OpenTokHandler_OnNewStream(object sender, EventArgs e)
        {
            VideoConnectionEventArgs args = (VideoConnectionEventArgs)e;
            AddVideoConnectionView(args);
            // While the local hand is raised, the status is sent again through the handler each
            // time a new stream arrives.
            if (RaisedHand)
            {
                openTokHandler.SetRaisedHandStatus(RaisedHand);
            }
        }
        private void AddVideoConnectionView(VideoConnectionEventArgs args)
        {
            VideoConnectionView vcv = null;
            VideoConnectionViewModel vcvm;
            // When the event has no StreamContainer, the view is built without a stream. Only
            // views that have a stream subscribe to their view model's PropertyChanged.
            if (args.StreamContainer == null)
            {
                vcvm = GetVideoConnectionViewModel(args.ConnectionID, args.OpenTokenConnectionData, true, args.IsScreenSharing);
                vcv = new VideoConnectionView(vcvm, UnPin);
            }
            else
            {
                vcvm = GetVideoConnectionViewModel(args.ConnectionID, args.OpenTokenConnectionData, false, args.IsScreenSharing);
                vcv = new VideoConnectionView(args.StreamContainer, vcvm, UnPin);
                vcvm.PropertyChanged += OnVideoConnectionViewModelPropertyChanged;
            }

            // A single tap pins this connection, but only in Double layout and only while nothing
            // is pinned.
            vcv.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    if (selectedViewLayout == ViewLayout.Double && !IsThereAPinnedVideo())
                    {
                        PinConnection(vcv.ConnectionID);
                    }
                }),
            });
            // A double tap toggles zoom only for full-size, non-ghost tiles. Thumbnails and
            // connection-only views ignore it.
            vcv.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 2,
                Command = new Command(() =>
                {
                    if (!vcv.IsThumbnail && !vcv.IsConnectionGhost)
                    {
                        openTokHandler.ToggleZoomForConnection(vcv.ConnectionID);
                    }
                })
            });
            // A new view starts hidden, input-transparent and sized to the whole container. It
            // stays that way until LayoutRemoteVideos gives it real bounds.
            vcv.Margin = new Thickness(0);
            vcv.IsVisible = false;
            vcv.InputTransparent = true;
            AbsoluteLayout.SetLayoutFlags(vcv, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(vcv, new Rectangle(0, 0, (double)App.Current.ScreenWidth, UseableHeight));
            remoteVideoContainer.Children.Add(vcv);

            // Each remote view gets a transparent, thumbnail-sized twin in the fakeScroll strip,
            // which receives the thumbnail taps.
            VideoConnectionDummyView dummy = new VideoConnectionDummyView()
            {
                WidthRequest = thumbnailWidth,
                HeightRequest = ThumbnailHeight,
                BackgroundColor = Color.Transparent,
                ConnectionID = args.ConnectionID,
                IsConnectionGhost = vcv.IsConnectionGhost
            };
            dummy.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    if (selectedViewLayout == ViewLayout.Double && !IsThereAPinnedVideo())
                    {
                        // dummy.ConnectionID is read when the tap happens, not when the command is
                        // created. LayoutRemoteVideos reassigns it, so the tap pins whichever
                        // connection the dummy currently stands for.
                        PinConnection(dummy.ConnectionID);
                    }
                }),
            });
            fakeScrollContent.Children.Add(dummy);

            // When a real stream view arrives, any ghost view and ghost dummy for the same
            // connection are hidden and flagged. The participant then appears only once.
            if (!vcv.IsConnectionGhost)
            {
                VideoConnectionView vcvGhost = remoteVideoContainer.Children.OfType<VideoConnectionView>().FirstOrDefault(m => m.IsConnectionGhost == true && m.ConnectionID == vcv.ConnectionID);
                if (vcvGhost != null)
                {
                    vcvGhost.IsHiddenGhost = true;
                    vcvGhost.IsVisible = false;
                    VideoConnectionDummyView dummyGhost = GetDummyForConnectionID(vcv.ConnectionID, true);
                    if(dummyGhost != null)
                    {
                        dummyGhost.IsHiddenGhost = true;
                        dummyGhost.IsVisible = false;
                    }
                }
            }
            LayoutRemoteVideos();
        }
        private void LayoutRemoteVideos()
        {
            double containerWidth = remoteVideoContainer.Width;
            double containerHeight = remoteVideoContainer.Height;
            int currentCount = remoteVideoContainer.Children.OfType<VideoConnectionView>().Where(m => !m.IsHiddenGhost).Count();
            List<VideoConnectionView> currentlyConnectedViews = GetVideoConnectionList();
            VideoConnectionView pinnedView = null;
            // Pinning only exists in Double layout. The pinned view is taken out of the list so it
            // gets its own bounds instead of a grid or thumbnail slot.
            if (selectedViewLayout == ViewLayout.Double)
            {
                pinnedView = currentlyConnectedViews.FirstOrDefault(x => x.IsPinned);
                if (pinnedView != null)
                {
                    currentlyConnectedViews.Remove(pinnedView);
                }
            }
            int conViewsCount = currentlyConnectedViews.Count();
            bool pinning = pinnedView != null;
            (List<AbsPosSize> gridBoundaries, AbsPosSize pinnedBoundaries, List<AbsPosSize> thumbnailPositions) = GetVideoBoundaries(conViewsCount, pinning);
            // The first gridBoundaries.Count views become full tiles, and the next
            // thumbnailPositions.Count views become thumbnails. Indexing relies on
            // GetVideoBoundaries returning no more positions than there are views.
            for (int i = 0; i < gridBoundaries.Count(); i++)
            {
                AbsPosSize aps = gridBoundaries[i];
                VideoConnectionView vcv = currentlyConnectedViews[i];
                // Each view is hidden while its bounds and mode change, then shown again once it
                // is configured.
                vcv.IsVisible = false;
                AbsoluteLayout.SetLayoutBounds(vcv, new Rectangle(aps.X, aps.Y, aps.Width, aps.Height));
                vcv.InputTransparent = false;
                vcv.IsThumbnail = false;
                // Example: a tile 200 wide gives ImageWidth = 0.7 * (200 - 2 * 1) = 138.6.
                vcv.ImageWidth = 0.7 * (aps.Width - 2 * VideoMargin);
                vcv.ShowLongName(true);
                vcv.IsVisible = true;

                VideoConnectionDummyView dummy = GetDummyForConnectionID(vcv.ConnectionID, vcv.IsConnectionGhost);
                // Full tiles take their own input, so their dummy is hidden.
                dummy.IsVisible = false;
            }
            if (pinnedBoundaries != null)
            {
                pinnedView.IsVisible = false;
                AbsoluteLayout.SetLayoutBounds(pinnedView, new Rectangle(pinnedBoundaries.X, pinnedBoundaries.Y, pinnedBoundaries.Width, pinnedBoundaries.Height));
                pinnedView.InputTransparent = false;
                pinnedView.IsThumbnail = false;
                pinnedView.ImageWidth = 0.7 * (pinnedBoundaries.Width - 2 * VideoMargin);
                pinnedView.ShowLongName(true);
                pinnedView.IsVisible = true;

                VideoConnectionDummyView dummy = GetDummyForConnectionID(pinnedView.ConnectionID, pinnedView.IsConnectionGhost);
                dummy.IsVisible = false;
            }
            for (int i = 0; i < thumbnailPositions.Count(); i++)
            {
                AbsPosSize aps = thumbnailPositions[i];
                // Example: with 4 grid slots and 2 thumbnail slots, views 4 and 5 in the list
                // become thumbnails.
                VideoConnectionView vcv = currentlyConnectedViews[i + gridBoundaries.Count()];
                vcv.IsVisible = false;
                AbsoluteLayout.SetLayoutBounds(vcv, new Rectangle(aps.X, aps.Y, aps.Width, aps.Height));

                // Thumbnails ignore input. Their visible dummy in the fakeScroll strip carries the
                // pin tap instead.
                vcv.InputTransparent = true;
                vcv.IsThumbnail = true;
                vcv.ImageWidth = 0.7 * (aps.Width - 2 * VideoMargin);
                vcv.ShowLongName(false);
                vcv.IsVisible = true;
                VideoConnectionDummyView dummyy = GetDummyForConnectionID(vcv.ConnectionID, vcv.IsConnectionGhost);
                dummyy.IsVisible = true;
            }
            // The visible dummies, in child order, are relabelled with the IDs of the thumbnail
            // views in list order. The i-th dummy then pins the i-th thumbnail, even if the two
            // collections were ordered differently.
            List<VideoConnectionDummyView> dummies = fakeScrollContent.Children.Select(x => (VideoConnectionDummyView)x).Where(x => x.IsVisible).ToList();
            for (int i = 0; i < thumbnailPositions.Count(); i++)
            {
                VideoConnectionView vcv = currentlyConnectedViews[i + gridBoundaries.Count()];
                if(i >= dummies.Count)
                {
                    break;
                }
                dummies[i].ConnectionID = vcv.ConnectionID;
                dummies[i].IsConnectionGhost = vcv.IsConnectionGhost;
            }
            // Full tiles and thumbnails are reported to the handler separately, excluding hidden
            // ghosts. Each call is skipped when its list is empty.
            List<string> connectionIDsForZoomOut = remoteVideoContainer.Children.OfType<VideoConnectionView>().Where(m => !m.IsHiddenGhost && !m.IsThumbnail).Select(x => x.ConnectionID).ToList();
            List<string> connectionIDsForTemporarilyZoomIn = remoteVideoContainer.Children.OfType<VideoConnectionView>().Where(m => !m.IsHiddenGhost && m.IsThumbnail).Select(x => x.ConnectionID).ToList();
            if (connectionIDsForZoomOut.Count > 0)
            {
                openTokHandler.UpdateZoomForConnections(connectionIDsForZoomOut);
            }
            if (connectionIDsForTemporarilyZoomIn.Count > 0)
            {
                openTokHandler.TemporarilyZoomInForConnections(connectionIDsForTemporarilyZoomIn);
            }

            // These getters are computed from the children, so they must be raised after every
            // relayout for the bindings to update.
            OnPropertyChanged(nameof(HasThumbnails));
            OnPropertyChanged(nameof(ShowEmptyBackgroundPicBig));
            OnPropertyChanged(nameof(ShowEmptyBackgroundPicUpper));
            OnPropertyChanged(nameof(ShowEmptyBackgroundPicLower));
            OnPropertyChanged(nameof(ShowEmptyInfoTextLower));
        }

        private void ToggleMicClicked(object sender, EventArgs e)
        {
            // The flag is flipped first, and the new value is passed to the handler, so the button
            // state and the audio publishing stay in step.
            MicOn = !MicOn;
            openTokHandler.SetAudioPublishingEnabled(MicOn);
        }
        private async void EndCallClicked(object sender, EventArgs e)
        {
            await Close();
        }
        private void ToggleVideoClicked(object sender, EventArgs e)
        {
            VideoOn = !VideoOn;
            openTokHandler.SetVideoPublishingEnabled(VideoOn);
        }
    }
}
