/*
 * Draws a round notification badge: a frame in the app's notification color holding a one-cell
 * grid where a white label and a BoxView overlap. Both bindable properties share one change
 * handler that recomputes font size, height, minimum width and corner radius from BadgeSize. The
 * badge stays a circle for short text and widens into a pill as the text grows.
 */
using System;
using Xamarin.Forms;

namespace App2.Views
{
    public class NotifyBadge : Xamarin.Forms.Frame
    {
        /// <summary>
        /// Defaults to an empty string; blank text makes the handler shrink the badge by two units.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(NotifyBadge), "",propertyChanged: HandlePropertyChanged,defaultBindingMode:BindingMode.OneWay);

        /// <summary>
        /// The default of 22 sets the height and minimum width before any blank-text reduction.
        /// </summary>
        public static readonly BindableProperty BadgeSizeProperty =
            BindableProperty.Create("BadgeSize", typeof(Double), typeof(NotifyBadge), 22.0d, propertyChanged: HandlePropertyChanged, defaultBindingMode: BindingMode.OneWay);

        private Label label;
        private Grid grid;
        private BoxView minWidthBoxView;

        public NotifyBadge()
        {
            // Text = Text copies the current value, which is the empty default here; font size and
            // heights stay unset until HandlePropertyChanged runs on a value change.
            label = new Label()
            {
                Margin = new Thickness(4,0,4,0),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Text
            };
            AutomationProperties.SetIsInAccessibleTree(label, false);

            grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = 0
            };
            grid.RowDefinitions.Add(new RowDefinition());
            // The auto-width column grows with the label text once it is wider than the BoxView.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(label, 0, 0);
            // This BoxView only keeps the shared column at least BadgeSize wide, so a one-digit
            // badge is as wide as it is tall.
            minWidthBoxView = new BoxView();
            grid.Children.Add(minWidthBoxView, 0, 0);
            this.Content = grid;

            this.Padding = 0;
            this.HasShadow = false;
            // Clipping keeps the grid's content inside the rounded corners.
            this.IsClippedToBounds = true;
            // Application resources must hold a Color under this key, or the cast fails.
            this.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["NotificationColor"];
            this.HorizontalOptions = LayoutOptions.End;
            this.VerticalOptions = LayoutOptions.Start;
            this.Margin = new Thickness(0,0,0,0);
            
            AutomationProperties.SetIsInAccessibleTree(this, false);
        }

        public String Text
        {
            get { return (String)GetValue(NotifyBadge.TextProperty); }
            set { SetValue(NotifyBadge.TextProperty, value); }
        }

        public Double BadgeSize
        {
            get { return (Double)GetValue(NotifyBadge.BadgeSizeProperty); }
            set { SetValue(NotifyBadge.BadgeSizeProperty, value); }
        }

        /// <summary>
        /// For BadgeSize 22 with text "5", the font is Math.Floor(22 / 1.33) = 16 and the radius is
        /// 11. With blank text, size drops to 20, giving font 15 and radius 10.
        /// </summary>
        private static void HandlePropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            NotifyBadge badge = (NotifyBadge)bindable;

            double size = badge.BadgeSize;
            string txt = badge.Text;
            if (string.IsNullOrWhiteSpace(txt))
                size -= 2;


            badge.label.Text = txt;
            badge.label.FontSize = Math.Floor(size / 1.33);
            badge.label.HeightRequest = size;
            badge.grid.RowDefinitions[0].Height = size;
            badge.minWidthBoxView.WidthRequest = size;
            badge.HeightRequest = size;
            // A radius of half the height gives fully rounded ends.
            badge.CornerRadius = (float)(size / 2.0);           
        }
    }
}
