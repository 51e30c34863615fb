/*
 * Holds the UI state for one participant tile in a video call, keyed by an immutable connection
 * ID. Participant details come from UpdateOpenTokenConnectionData, and speaking and mute state
 * from UpdateAudioInfo. Placement, layout and attention state are set from outside. Setters
 * compare against the old value and then raise notifications for derived properties such as
 * PriorityWeight, ShowPin, ModeratorTitle and the attention border, so those derived properties
 * never need to be set directly.
 */
using System;
using MvvmHelpers;
using Xamarin.Forms;
using App2.Views;

namespace App2.ViewModels
{
    public class VideoConnectionViewModel : ObservableObject
    {
        private bool _isThumbnail = false;
        private double _imageWidth = 0;
        private bool _raisedHand = false;
        private bool _isSpeaking = false;
        private bool _isModerator = false;
        private bool _isShowingVideo = false;
        private bool _isScreenSharing = false;
        private bool _isMuted = false;
        private bool _isPinned = false;
        private bool _showFullName = false;

        private ViewLayout _selectedViewLayout;
        private OpenTokenConnectionData _openTokenConnectionData = null;


        public VideoConnectionViewModel(string connectionID, bool isConnectionGhost)
        {
            ConnectionID = connectionID;
            IsConnectionGhost = isConnectionGhost;
        }


        // Public visible connection info.


        public string ShortName => _openTokenConnectionData?.FirstName ?? "";

        /// <summary>
        /// Moderators get first and last name, others only the first name. Trim removes the space
        /// left by a missing part; for example, first name "Anna" with a null last name gives "Anna
        /// " and then "Anna". With no connection data the result is "".
        /// </summary>
        public string LongName
        {
            get
            {
                try
                {
                    var name = "";

                    if (_openTokenConnectionData != null)
                    {
                        if (_openTokenConnectionData.IsModerator)
                        {
                            name = _openTokenConnectionData.FirstName + " " + _openTokenConnectionData.LastName;
                        }
                        else
                        {
                            name = _openTokenConnectionData.FirstName ?? "";
                        }
                        name = name.Trim();
                    }
                    return name;
                }
                catch(Exception) // If undefined return placeholder
                {
                    return "??";
                }
            }
        }

        public string ConnectionID { get; }

        public bool IsConnectionGhost { get; }

        public bool IsHiddenGhost { get; set; }


        // Public visible connection placement


        public bool IsThumbnail
        {
            get { return _isThumbnail; }
            set { SetProperty(ref _isThumbnail, value); }
        }

        public double ImageWidth
        {
            get { return _imageWidth; }
            set { SetProperty(ref _imageWidth, value); }
        }

        public bool ShowLongName
        {
            get { return _showFullName; }
            set { SetProperty(ref _showFullName, value); }
        }


        // Public visible connection attention items


        public bool RaisedHand
        {
            get { return _raisedHand; }
            // The equality check ensures the border notifications fire only on a real change.
            set
            {
                if (_raisedHand != value)
                {
                    SetProperty(ref _raisedHand, value);
                    OnPropertyChanged(nameof(AttentionBorderColor));
                    OnPropertyChanged(nameof(ShowAttentionBorder));
                }
            }

        }

        public bool IsSpeaking
        {
            get { return _isSpeaking; }
            // Speaking affects sort order as well as the border, so PriorityWeight is re-raised
            // here too.
            set
            {
                if (_isSpeaking != value)
                {
                    SetProperty(ref _isSpeaking, value);
                    OnPropertyChanged(nameof(PriorityWeight));
                    OnPropertyChanged(nameof(AttentionBorderColor));
                    OnPropertyChanged(nameof(ShowAttentionBorder));
                }
            }

        }

        public bool IsShowingVideo
        {
            get { return _isShowingVideo; }
            set
            {
                if (_isShowingVideo != value)
                {
                    _isShowingVideo = value;
                    OnPropertyChanged(nameof(PriorityWeight));
                }
            }
        }

        public bool IsScreenSharing
        {
            get { return _isScreenSharing; }
            set
            {
                if (_isScreenSharing != value)
                {
                    _isScreenSharing = value;
                    OnPropertyChanged(nameof(PriorityWeight));
                }
            }
        }



        public bool IsMuted
        {
            get { return _isMuted; }
            set
            {
                if (_isMuted != value)
                {
                    SetProperty(ref _isMuted, value);
                }
            }
        }

        public bool ShowPin
        {
            get
            {
                // The pin is shown only in the Double layout, so both the IsPinned and
                // SelectedViewLayout setters re-raise this property.
                return _isPinned && (_selectedViewLayout == ViewLayout.Double);
            }
        }

        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                if (_isPinned != value)
                {
                    _isPinned = value;
                    OnPropertyChanged(nameof(ShowPin));
                }
            }
        }

        public ViewLayout SelectedViewLayout
        {
            // This property is write-only; the value is stored only so ShowPin can compare it with
            // ViewLayout.Double.
            set
            {
                if (_selectedViewLayout != value)
                {
                    _selectedViewLayout = value;
                    OnPropertyChanged(nameof(ShowPin));
                }
            }
        }

        public bool IsModerator
        {
            get { return _isModerator; }
            set
            {
                if (_isModerator != value)
                {
                    SetProperty(ref _isModerator, value);
                    OnPropertyChanged(nameof(ModeratorTitle));
                }
            }
        }

        public string ModeratorTitle
        {
            get
            {
                // Empty if no connection data has been set yet, for example when IsModerator
                // changes before UpdateOpenTokenConnectionData runs.
                return _openTokenConnectionData?.ModeratorTitle ?? "";
            }
        }



        // Sorting


        public int PriorityWeight => 4*BoolToInt(IsScreenSharing) + 2*BoolToInt(IsShowingVideo) + BoolToInt(IsSpeaking);
        /// <summary>
        /// Same as PriorityWeight without the video term: screen sharing counts 2 and speaking 1,
        /// giving 0 to 3. PriorityWeight uses 4, 2 and 1, giving 0 to 7. For example, sharing plus
        /// speaking scores 5 and outranks video plus speaking at 3, so any screen sharer sorts
        /// above any non-sharer.
        /// </summary>
        public int PriorityWeightExclIsShowingVideo => 2 * BoolToInt(IsScreenSharing) + BoolToInt(IsSpeaking);



        // Private


        private int BoolToInt(bool x)
        {
            return (x) ? 1 : 0;
        }



        // Attention border (public)


        public bool ShowAttentionBorder
        {
            get
            {
                // Either raised hand or speaking shows the border. AttentionBorderColor decides
                // which colour is used.
                return RaisedHand || IsSpeaking;
            }
        }

        public Color AttentionBorderColor
        {
            get
            {
                // Speaking takes precedence over a raised hand. Transparent is returned only when
                // neither applies.
                if (IsSpeaking)
                {
                    return (Color)Application.Current.Resources["Primary"];
                }
                else if (RaisedHand)
                {
                    return (Color)Application.Current.Resources["RaisedHandColor"];
                }
                else
                {
                    return Color.Transparent;
                }
            }
        }



        // Code API

        public void UpdateOpenTokenConnectionData(OpenTokenConnectionData openTokenConnectionData)
        {
            // The data is assigned before IsModerator is set, so a ModeratorTitle notification
            // raised by that setter reads the new data. LongName and ShortName are raised
            // explicitly because they read the field directly.
            _openTokenConnectionData = openTokenConnectionData;

            IsModerator = _openTokenConnectionData.IsModerator;

            OnPropertyChanged(nameof(LongName));
            OnPropertyChanged(nameof(ShortName));
        }

        public void UpdateAudioInfo(bool isSpeaking, bool hasAudio)
        {
            // hasAudio false sets IsMuted true. The discards let the conditional expressions run
            // as statements, and each setter does nothing when the value is unchanged.
            _ = hasAudio ? IsMuted = false : IsMuted = true;
            _ = isSpeaking ? IsSpeaking = true : IsSpeaking = false;
        }
    }
}
