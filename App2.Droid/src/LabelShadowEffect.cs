/*
 * When attached to a label, copies the radius, offsets and colour of the element's ShadowEffect
 * onto the Android TextView's shadow layer; detaching does nothing, so the shadow stays.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Widget;
using App2.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect (typeof(App2.Droid.LabelShadowEffect), "LabelShadowEffect")]

namespace App2.Droid
{
    public class LabelShadowEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                var label = Control as TextView;
                // Nothing is applied without a ShadowEffect on the element; failures, such as a
                // control that is not a TextView, are only logged.
                if (!(Element.Effects.FirstOrDefault(e => e is ShadowEffect) is ShadowEffect shadow)) return;
                float radius = shadow.Radius;
                float distanceX = shadow.DistanceX;
                float distanceY = shadow.DistanceY;
                Android.Graphics.Color shadowColor = shadow.Color.ToAndroid();
                label.SetShadowLayer(radius, distanceX, distanceY, shadowColor);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine ("effect: Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        protected override void OnDetached ()
        {}
    }
}
