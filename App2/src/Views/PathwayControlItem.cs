namespace App2.Views
{
    public class PathwayControlItem
    {
        public _WELVOTRO.MobileCommon.PathwayStep PathwayStep { get; set; }
        public App2.ViewModels.PathwayStepViewModel PathwayStepViewModel { get; set; }
        public bool BallIsSolid { get; set; }
        /// <summary>
        /// Cached spinner; stays null until GetActivityIndicator creates it.
        /// </summary>
        Xamarin.Forms.ActivityIndicator _activityIndicator;

        /// <summary>
        /// Builds the step's view model first, because AppHelper needs it together with the next
        /// step and the mode to decide whether the ball is drawn solid.
        /// </summary>
        public PathwayControlItem(_WELVOTRO.MobileCommon.PathwayStep pathwayStep, _WELVOTRO.MobileCommon.PathwayStep nextPathwayStep, _WELVOTRO.MobileCommon.Issue issue, PathwayControlMode pathwayControlMode)
        {
            PathwayStep = pathwayStep;
            PathwayStepViewModel = new App2.ViewModels.PathwayStepViewModel(pathwayStep, issue);
            BallIsSolid = AppHelper.IsPathwayBallSolid(PathwayStep, PathwayStepViewModel, nextPathwayStep, pathwayControlMode);
        }

        /// <summary>
        /// Creates the spinner at most once and only when ProductType is 4 or 2; for any other type
        /// this returns null, so callers must check.
        /// </summary>
        public Xamarin.Forms.ActivityIndicator GetActivityIndicator()
        {
            if ((PathwayStepViewModel.ProductType == 4 || PathwayStepViewModel.ProductType == 2) &&
                _activityIndicator == null)
            {
                // Starts running but hidden, so showing it later only needs IsVisible switched on.
                _activityIndicator = new Xamarin.Forms.ActivityIndicator
                {
                    HeightRequest = App.Current.RightArrowSize,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                    Color = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["MediumTextColor"],
                    IsRunning = true,
                    IsEnabled = true,

                    IsVisible = false
                };
            }


            return _activityIndicator;

        }
        public Xamarin.Forms.View InvisibleWhenActivityIndicator { get; set; }

    }

}
