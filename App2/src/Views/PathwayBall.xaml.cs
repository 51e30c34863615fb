/*
 * Draws one pathway step as a round ball made of nested frames, with an icon label and a
 * notification badge. An outer circle uses the border color, and an inner disc, smaller by the
 * border thickness, uses the background color and holds the icon. The constructor picks the colors
 * from application resources. It bases them on the control mode, on whether AppHelper says the
 * ball is solid, and on whether the step has started. It then stores the radius and thickness and
 * calls Update once, which turns these values into frame sizes, corner radii and colors. The
 * badge's text and visibility are bound to the step's view model.
 */
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PathwayBall : ContentView
    {
        /// <summary>
        /// The frames in Update are 2 * Radius wide and high, so the default of 20 gives 40-unit
        /// circles.
        /// </summary>
        public static readonly BindableProperty RadiusProperty =
           BindableProperty.Create("Radius", typeof(double), typeof(PathwayBall), 20d,
                   BindingMode.TwoWay, propertyChanged: HandleRadiusPropertyChanged);
        /// <summary>
        /// Update subtracts this from Radius to size the inner disc, so a thickness at or above the
        /// radius leaves a zero or negative size.
        /// </summary>
        public static readonly BindableProperty BorderThicknessProperty =
      BindableProperty.Create("BorderThickness", typeof(double), typeof(PathwayBall), 1d, BindingMode.TwoWay, propertyChanged: HandleBorderThicknessPropertyChanged);

        /// <summary>
        /// Fills the inner disc. The constructor sets it to the border color for solid balls and to
        /// white otherwise.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty =
           BindableProperty.Create("BackgroundColor", typeof(Color), typeof(PathwayBall), Color.White, BindingMode.TwoWay, propertyChanged: HandleBackgroundColorPropertyChanged);
        public static readonly BindableProperty BorderColorProperty =
           BindableProperty.Create("BorderColor", typeof(Color), typeof(PathwayBall), Color.Black, BindingMode.TwoWay, propertyChanged: HandleBorderColorPropertyChanged);

        /// <summary>
        /// Update places this label as the content of the inner disc.
        /// </summary>
        public static readonly BindableProperty ContentLabelProperty =
           BindableProperty.Create("ContentLabel", typeof(Label), typeof(PathwayBall), null, BindingMode.TwoWay, propertyChanged: HandleContentLabelPropertyChanged);

        /// <summary>
        /// Set once in the constructor, and used by Update as the badge's binding context.
        /// </summary>
        public PathwayStepViewModel PathwayStepViewModel { get; private set; }

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }
        public double BorderThickness
        {
            get { return (double)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public Label ContentLabel
        {
            get { return (Label)GetValue(ContentLabelProperty); }
            set { SetValue(ContentLabelProperty, value); }
        }

        public PathwayBall(PathwayControlMode pathwayControlMode
            , PathwayStep pathwayStep, PathwayStepViewModel pathwayStepViewModel, PathwayStep nextPathwayStep
            , double ballRadius, double ballBorderThickness)
        {
            InitializeComponent();

            PathwayStepViewModel = pathwayStepViewModel;
            // The resource indexer throws if a key is missing, and the cast throws if the value is
            // not a Color.
            var ballDoneColor = (Color)Application.Current.Resources["BallDone"];

            bool pathwayBallIsSolid = AppHelper.IsPathwayBallSolid(pathwayStep, pathwayStepViewModel, nextPathwayStep, pathwayControlMode);

            Color borderColor;
            Color fontColor;
            // Read-only mode is checked first, so it overrides a solid ball's colors. A solid ball
            // gets the active border with a white icon. Otherwise a started step uses the done
            // color and a not-started step the inactive color, for both border and icon.
            if (pathwayControlMode == PathwayControlMode.ReadOnly)
            {
                borderColor = (Color)Application.Current.Resources["BallReadOnly"];
                fontColor = borderColor;
            }
            else if (pathwayBallIsSolid)
            {
                borderColor = (Color)Application.Current.Resources["BallActive"];
                fontColor = Color.White;
            }
            else
            {
                var startedStep = pathwayStep.StepStatus != StepStatusEnum.NotStarted;
                borderColor = startedStep? ballDoneColor : (Color)Application.Current.Resources["BallInactive"];
                fontColor = borderColor;
            }

            // Solid balls fill the inner disc with the border color. The others stay white so the
            // colored ring and icon show.
            BackgroundColor = pathwayBallIsSolid ? borderColor : Color.White;
            BorderColor = borderColor;

            // These must be set before Update, which reads them.
            Radius = ballRadius;
            BorderThickness = ballBorderThickness;

            // Keeps the ball and, below, its label out of the screen-reader tree.
            AutomationProperties.SetIsInAccessibleTree(this, false);
            ContentLabel = new Label
            {
                FontFamily = "FASolid",
                Text = pathwayStepViewModel.IconText,
                TextColor = fontColor,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = 0
            };

            AutomationProperties.SetIsInAccessibleTree(ContentLabel, false);
            // Runs once, after every property is set, to build the visuals from those values.
            Update();

        }
        void Update()
        {
            // frameBackground and frameExtContainer are both full-size circles filled and edged
            // with the border color, and they form the visible ring.
            frameBackground.BackgroundColor = BorderColor;
            frameBackground.BorderColor = BorderColor;
            frameBackground.HeightRequest = 2 * Radius;
            frameBackground.WidthRequest = 2 * Radius;
            frameBackground.CornerRadius = (float)Radius;

            frameExtContainer.BackgroundColor = BorderColor;
            frameExtContainer.BorderColor = BorderColor;
            frameExtContainer.HeightRequest = 2 * Radius;
            frameExtContainer.WidthRequest = 2 * Radius;
            frameExtContainer.CornerRadius = (float)Radius;

            // With Radius 20 and BorderThickness 1, intRadius is 19, which gives a 38-unit disc
            // and leaves a 1-unit ring of border color around it.
            var intRadius = Radius - BorderThickness;
            frameIntContainer.BackgroundColor = BackgroundColor;
            frameIntContainer.BorderColor = BackgroundColor;
            frameIntContainer.HeightRequest = 2 * intRadius;
            frameIntContainer.WidthRequest = 2 * intRadius;
            frameIntContainer.CornerRadius = (float)intRadius;
            frameIntContainer.Content = ContentLabel;

            // The negative top and right margins shift the 18-unit badge 3 units outward on those
            // sides.
            var sot = new NotifyBadge
            {
                BadgeSize = 18,
                Margin = new Thickness(0, -3, -3, 0),

            };
            // The paths resolve against the step view model set as BindingContext below, so the
            // badge text and visibility come from its NotifyContent and ShowNotify.
            sot.SetBinding(NotifyBadge.TextProperty, "NotifyContent");
            sot.SetBinding(IsVisibleProperty, "ShowNotify");
            sot.BindingContext = PathwayStepViewModel;
            theGrid.Children.Add(sot);

        }
        /// <summary>
        /// Each handler casts the bindable to PathwayBall and assigns newValue through the matching
        /// CLR property. None of them call Update.
        /// </summary>
        private static void HandleRadiusPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (PathwayBall)bindable;
            control.Radius = (double)newValue;
        }
        private static void HandleBorderThicknessPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (PathwayBall)bindable;
            control.BorderThickness = (double)newValue;
        }
        private static void HandleBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (PathwayBall)bindable;
            control.BackgroundColor = (Color)newValue;
        }
        private static void HandleBorderColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (PathwayBall)bindable;
            control.BorderColor = (Color)newValue;
        }
        private static void HandleContentLabelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (PathwayBall)bindable;
            control.ContentLabel = (Label)newValue;
        }
    }
}
