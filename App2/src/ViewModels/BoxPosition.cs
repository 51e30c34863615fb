using MvvmHelpers;

namespace App2.ViewModels
{
    /// <summary>
    /// One box of the drop-in queue row. The boxes share the screen width between the side
    /// margins; the user's box fills its share, the others are smaller. Without content (no
    /// position in the queue) every box is a plain small box.
    /// </summary>
    public class BoxPosition : ObservableObject
    {
        private bool _isPartOfQueue;
        private bool _isUsersPosition;
        private int _positionInQueue;
        private bool _showContent;

        public BoxPosition(double sideMargin, int totNoOfBoxes, double boxPositionListSpacing)
        {
            LargeWidth = (App.Current.ScreenWidth - 2 * sideMargin - (totNoOfBoxes - 1) * boxPositionListSpacing) / totNoOfBoxes;
            LargeHeight = LargeWidth;
            SmallWidth = 0.75 * LargeWidth;
            SmallHeight = SmallWidth;
        }

        public double LargeWidth { get; }

        public double LargeHeight { get; }

        public double SmallWidth { get; }

        public double SmallHeight { get; }

        public bool IsPartOfQueue
        {
            get => _isPartOfQueue && _showContent;
            set => SetProperty(ref _isPartOfQueue, value);
        }

        public bool IsUsersPosition
        {
            get => _isUsersPosition && _showContent;
            set => SetProperty(ref _isUsersPosition, value);
        }

        public int PositionInQueue
        {
            get => _positionInQueue;
            set => SetProperty(ref _positionInQueue, value);
        }

        public bool ShowContent
        {
            get => _showContent;
            set => SetProperty(ref _showContent, value, onChanged: () =>
            {
                OnPropertyChanged(nameof(IsPartOfQueue));
                OnPropertyChanged(nameof(IsUsersPosition));
            });
        }
    }
}
