/*
 * Builds the per-item view for a box position as a DataTemplate whose factory stacks three layers
 * in one grid cell: a plain small box, a framed large box, and a centered stack of queue labels.
 * The item's IsUsersPosition value decides which box shows, IsPartOfQueue decides whether the
 * labels show, and the box sizes come from the bound Small and Large dimensions. Colors come from
 * GetColorResource, which checks the page's resources before the application's.
 */
using App2.Helpers;
using Xamarin.Forms;

namespace App2.Views
{
    public partial class DropInPage
    {
        /// <summary>
        ///     Creates the template that shows a single box position.
        /// </summary>
        private DataTemplate CreateBoxPositionTemplate()
        {
            // The factory runs for every view the template creates, so each item gets its own
            // tree, and its bindings resolve against that item's binding context.
            return new DataTemplate(() =>
            {
                var grid = new Grid();

                // Box shown for positions that are not the user's.
                var smallBox = new BoxView
                {
                    BackgroundColor = GetColorResource("LightTextColor"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // With the inverted binding, the small box and the large box are mutually
                // exclusive: exactly one is visible for any IsUsersPosition value.
                smallBox.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsUsersPosition", BindingMode.OneWay, new InverseBoolConverter()));
                smallBox.SetBinding(VisualElement.HeightRequestProperty, "SmallHeight");
                smallBox.SetBinding(VisualElement.WidthRequestProperty, "SmallWidth");
                grid.Children.Add(smallBox);

                // Framed box shown for the user's position.
                var largeBox = new Grid
                {
                    BackgroundColor = GetColorResource("LightBackgroundColor"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                largeBox.SetBinding(VisualElement.IsVisibleProperty, "IsUsersPosition");
                largeBox.SetBinding(VisualElement.HeightRequestProperty, "LargeHeight");
                largeBox.SetBinding(VisualElement.WidthRequestProperty, "LargeWidth");

                // The frame fills the large box, and the inner box, added later in the same cell,
                // draws over it inset by 1 on each side, leaving a 1-unit LightTextColor border; a
                // 40x40 large box shows a 38x38 inner area.
                var frame = new BoxView
                {
                    BackgroundColor = GetColorResource("LightTextColor"),
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill
                };
                largeBox.Children.Add(frame);

                var inner = new BoxView
                {
                    BackgroundColor = GetColorResource("LightBackgroundColor"),
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(1)
                };
                largeBox.Children.Add(inner);
                grid.Children.Add(largeBox);

                // Queue information.
                var queueLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 0
                };
                // The layout is added to the grid last, so its labels draw above whichever box is
                // visible.
                queueLayout.SetBinding(VisualElement.IsVisibleProperty, "IsPartOfQueue");

                var positionLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Margin = new Thickness(0),
                    TextColor = GetColorResource("LightBackgroundColor"),
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                positionLabel.SetBinding(Label.TextProperty, "PositionInQueue");
                AutomationProperties.SetIsInAccessibleTree(positionLabel, false);
                // The default text color equals the inner box's LightBackgroundColor, so for the
                // user's position this trigger switches the number to black to keep it visible.
                var usersPositionTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsUsersPosition"),
                    Value = "True"
                };
                usersPositionTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
                positionLabel.Triggers.Add(usersPositionTrigger);
                queueLayout.Children.Add(positionLabel);

                var youLabel = new Label
                {
                    Text = "Du",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Margin = new Thickness(0),
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                youLabel.SetBinding(VisualElement.IsVisibleProperty, "IsUsersPosition");
                // Both labels are kept out of the accessibility tree, so screen readers do not
                // read the number or "Du" on their own.
                AutomationProperties.SetIsInAccessibleTree(youLabel, false);
                queueLayout.Children.Add(youLabel);

                grid.Children.Add(queueLayout);

                return grid;
            });
        }

        private Color GetColorResource(string key)
        {
            // A key found in the page's own resources takes precedence; otherwise the application
            // dictionary is read directly, and either value is cast to Color.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return (Color)value;

            return (Color)Application.Current.Resources[key];
        }
    }
}
