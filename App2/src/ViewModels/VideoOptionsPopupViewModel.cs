/*
 * Backs the video options popup with a snapshot taken at construction: the raised-hand state picks
 * the toggle text and the layout picks which option shows as selected. These inputs do not change
 * afterwards. SelectedViewLayout, which starts null, and ToggleRaisedHand are plain settable
 * properties with no logic here. Bottom padding is the safe-area padding, but never less than 10.
 */
using MvvmHelpers;
using App2.Views;
using System;

namespace App2.ViewModels
{
    public class VideoOptionsPopupViewModel : BaseViewModel
    {
        private bool _raisedHand = false;
        private ViewLayout _viewLayout;

        public VideoOptionsPopupViewModel(bool raisedHand, ViewLayout viewLayout)
        {
            this._raisedHand = raisedHand;
            this._viewLayout = viewLayout;
            // Example: a safe bottom padding of 34 gives 34, and 0 gives 10.
            BottomPadding = Math.Max(10, App.Current.SafeBottomPadding);
        }

        public double BottomPadding { get; }

        public string RaisedHandText
        {
            get
            {
                if (!_raisedHand)
                {
                    return "Räck upp handen";
                }
                else
                {
                    return "Ta ner handen";
                }
            }
        }

        public bool IsFocusViewSelected
        {
            get { return this._viewLayout == ViewLayout.Focus; }
        }

        public bool IsDoubleViewSelected
        {
            get { return this._viewLayout == ViewLayout.Double; }
        }

        public bool IsGalleryViewSelected
        {
            get { return this._viewLayout == ViewLayout.Gallery; }
        }



        public ViewLayout? SelectedViewLayout { get; set; }
        public bool ToggleRaisedHand { get; set; } = false;
    }
}
