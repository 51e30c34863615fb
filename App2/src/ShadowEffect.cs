/*
 * Declares two Xamarin.Forms routing effects that the platform resolves by their ID strings;
 * ShadowEffect only carries radius, color and offset values.
 */
using Xamarin.Forms;

namespace App2 {

    public class ShadowEffect: RoutingEffect {
        
        public ShadowEffect() : base("App2.LabelShadowEffect") { }

        public float Radius { get; set; }
        public Color Color { get; set; }
        public float DistanceX { get; set; }
        public float DistanceY { get; set; }
    }

    public class NoShiftEffect : RoutingEffect {
        public NoShiftEffect() : base("App2.NoShiftEffect") { }
    }
}
