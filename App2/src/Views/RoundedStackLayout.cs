using Xamarin.Forms;

namespace App2.Views
{
    /// <summary>
    /// A StackLayout whose content is clipped to rounded corners.
    /// </summary>
    public class RoundedStackLayout : StackLayout
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(RoundedStackLayout), 0.0);

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
