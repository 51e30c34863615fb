/*
 * Custom Xamarin.Forms view types. FrameFix is a Frame subclass that adds no behavior of its own.
 * GradientColorStack is a StackLayout that clips its children to its bounds and holds a start
 * color, an end color and a direction as bindable properties. The gradient values are only stored
 * here, and nothing in this code draws them.
 */
using System;
using Xamarin.Forms;

namespace App2.Views
{
    public class FrameFix : Frame
    {
        public FrameFix()
        {
        }
    }

    public class GradientColorStack : StackLayout
    {
        public GradientColorStack()
        {
            // Any part of a child that falls outside the layout's bounds is cut off at its edges.
            IsClippedToBounds = true;
        }

        /// <summary>
        /// Start and end colors both default to white, so a stack with neither one set has the same
        /// color at both ends.
        /// </summary>
        public static BindableProperty StartColorProperty =
            BindableProperty.Create(
                "StartColor",
                typeof(Color),
                typeof(GradientColorStack),
                Color.White,
                BindingMode.OneWay,
                null,
                HandleStartColorPropertyChanged
                );

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public static BindableProperty EndColorProperty =
            BindableProperty.Create(
                "EndColor",
                typeof(Color),
                typeof(GradientColorStack),
                Color.White,
                BindingMode.OneWay,
                null,
                HandleEndColorPropertyChanged
                );

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        /// <summary>
        /// The direction defaults to LeftToRight when none is bound.
        /// </summary>
        public static BindableProperty GradientColorDirectionProperty =
            BindableProperty.Create(
                "GradientColorDirection",
                typeof(GradientColorDirection),
                typeof(GradientColorStack),
                GradientColorDirection.LeftToRight,
                BindingMode.OneWay,
                null,
                HandleGradientColorDirectionPropertyChanged
                );

        public GradientColorDirection GradientColorDirection
        {
            get => (GradientColorDirection)GetValue(GradientColorDirectionProperty);
            set => SetValue(GradientColorDirectionProperty, value);
        }

        /// <summary>
        /// Each of these handlers reassigns the new value through the CLR setter, which stores the
        /// same value again with SetValue; no other work happens.
        /// </summary>
        static void HandleStartColorPropertyChanged(BindableObject bindable, System.Object oldValue, System.Object newValue)
            => ((GradientColorStack)bindable).StartColor = (Color)newValue;

        static void HandleEndColorPropertyChanged(BindableObject bindable, System.Object oldValue, System.Object newValue)
            => ((GradientColorStack)bindable).EndColor = (Color)newValue;

        static void HandleGradientColorDirectionPropertyChanged(BindableObject bindable, System.Object oldValue, System.Object newValue)
            => ((GradientColorStack)bindable).GradientColorDirection = (GradientColorDirection)newValue;
    }

}
