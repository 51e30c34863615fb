// Stand-in for Xamarin.Forms.Maps' Map and Pin: a Forms view holding its pins. Map tiles are not drawn
// here, so a region moved to is shown nowhere.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public void MoveToRegion(MapSpan mapSpan)
        {
        }
    }

    public class Pin : Element
    {
        public string Label { get; set; }

        public string Address { get; set; }

        public PinType Type { get; set; }

        public Position Position { get; set; }

        public event EventHandler<PinClickedEventArgs> InfoWindowClicked;

        /// <summary>A tap on the pin's info window, as the map on the phone reports it.</summary>
        public void SendInfoWindowClick()
        {
            InfoWindowClicked?.Invoke(this, new PinClickedEventArgs());
        }
    }

    public enum PinType
    {
        Place,
    }

    public class PinClickedEventArgs : EventArgs
    {
    }
}
