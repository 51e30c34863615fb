/*
 * Slides a chat panel over the video meeting page, in from the right edge to show it and back off
 * that edge to hide it, and switches the status bar style to match. The slide is a 350 ms
 * animation, after which the panel's absolute layout bounds are pinned to the end position. Named
 * change notifications follow so bindings on those properties re-read them.
 */
using System;
using static System.Diagnostics.Debug;

using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using App2.ViewModels;

using FFImageLoading;
using FFImageLoading.Transformations;

using Xamarin.Forms;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;


namespace App2.Views {
    public partial class VideoMeetingPage : ContentPage, INotifyPropertyChanged {
        /// <summary>
        /// Holds a read-only position and size as four doubles.
        /// </summary>
        private class AbsPosSize {
            public AbsPosSize(double x, double y, double width, double height) {
                X = x;
                Y = y;
                Width = width;
                Height = height;
            }
            public double X { get; }
            public double Y { get; }
            public double Width { get; }
            public double Height { get; }
        }

        /// <summary>
        /// Passing null signals that every property changed, so all bindings refresh.
        /// </summary>
        private void subscriberIsHiddenPropertyChanged(object sender, PropertyChangedEventArgs e) {
            OnPropertyChanged(null);
        }

        public async Task toggleUIswitch(bool isVisible, bool initial = false) {
            if (isVisible) {
                await chatView.Activate();
                chatGrid.IsVisible = true;
                // Jumps to the newest message without animation before the panel slides into view.
                await chatView.MessageListScrollTo(ScrollToPosition.End, false); // History ScrollToEnd
                await chatGrid.LayoutTo(new Rectangle(0, 0, App.Current.ScreenWidth, screenHeight), 350, null);
                // LayoutTo moves the view only until the next layout pass, so the stored bounds
                // must match the end position.
                AbsoluteLayout.SetLayoutBounds(chatGrid, new Rectangle(0, 0, App.Current.ScreenWidth, screenHeight));
                App.Current.StatusBarModeSet(StatusBarMode.Default);
            } else {
                // An x of ScreenWidth puts the panel just past the right edge; it is hidden only
                // after the slide ends.
                await chatGrid.LayoutTo(new Rectangle(App.Current.ScreenWidth, 0, App.Current.ScreenWidth, screenHeight), 350, null);
                AbsoluteLayout.SetLayoutBounds(chatGrid, new Rectangle(App.Current.ScreenWidth, 0, App.Current.ScreenWidth, screenHeight));
                chatGrid.IsVisible = false;
                chatView.DeActivate();
                App.Current.StatusBarModeSet(StatusBarMode.Video);
            }
            OnPropertyChanged("MyVideoIsVisible");
            OnPropertyChanged("HeaderIsVisible");
        }
    }
}
