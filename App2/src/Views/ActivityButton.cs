/*
 * Wraps a Button and an ActivityIndicator stacked in one grid cell and keeps both in step with the
 * bindable properties Caption, Command and IsBusy and with the inherited IsEnabled. Each of the
 * three bindable properties calls HandlePropertyChanged on change, and IsEnabled is caught in the
 * OnPropertyChanged override; both routes end in Update. Update copies the current values onto the
 * inner button and spinner, so the bindable properties hold all the state and the two parts only
 * mirror it.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace App2.Views
{
    /// <summary>
    /// A button that turns into a spinner while IsBusy is set; it cannot be pressed while busy or
    /// disabled.
    /// </summary>
    public class ActivityButton : ContentView
    {
        public static readonly BindableProperty CaptionProperty =
            BindableProperty.Create(nameof(Caption), typeof(string), typeof(ActivityButton), "", propertyChanged: HandlePropertyChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ActivityButton), null, propertyChanged: HandlePropertyChanged);

        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(ActivityButton), false, propertyChanged: HandlePropertyChanged);

        private readonly Button button;
        private readonly ActivityIndicator activityIndicator;

        public ActivityButton()
        {
            button = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // InputTransparent lets touches pass through the spinner to the button beneath it.
            activityIndicator = new ActivityIndicator
            {
                Color = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };

            var grid = new Grid { Padding = 0, RowSpacing = 0, ColumnSpacing = 0 };
            grid.Children.Add(button);
            // Added after the button so the spinner is drawn on top of it.
            grid.Children.Add(activityIndicator);
            Content = grid;

            // The property callbacks that fired before the parts existed returned early, so this
            // call applies the starting values: an empty caption, a hidden spinner and an enabled
            // button.
            Update();
        }

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        /// <summary>
        /// IsEnabled belongs to the base class and has no callback here, so its change is matched
        /// by property name instead.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                Update();
            }
        }

        private static void HandlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ActivityButton)bindable).Update();
        }

        private void Update()
        {
            // Property changes raised while the base class is being built come before the parts
            // exist.
            if (button == null)
            {
                return;
            }

            // The caption is hidden while busy so only the spinner shows.
            button.Text = IsBusy ? "" : Caption;
            button.Command = Command;
            // Busy overrides enabled: with IsEnabled true and IsBusy true the button is still
            // disabled, so the command cannot run again while the spinner shows.
            button.IsEnabled = IsEnabled && !IsBusy;
            activityIndicator.IsRunning = IsBusy;
            activityIndicator.IsVisible = IsBusy;
        }
    }
}
