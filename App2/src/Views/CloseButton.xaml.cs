/*
 * Draws a round close icon with SkiaSharp: a filled disc in the app's medium background color,
 * crossed by an X of two round-capped strokes in the medium text color. Each size comes from the
 * paint surface, so the icon scales with the view.
 */
using System;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CloseButton : global::Xamarin.Forms.ContentView {
        
        public CloseButton () {

            InitializeComponent();
            
        }
        
        void OnCanvasViewPaintSurface (object sender, SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs e) {
            SkiaSharp.SKImageInfo info = e.Info;
            SkiaSharp.SKSurface surface = e.Surface;
            SkiaSharp.SKCanvas canvas = surface.Canvas;

            // Width and height are halved with integer division before conversion. For a 101x80
            // surface the center is (50, 40) and the radius is 40.
            SkiaSharp.SKPoint center = new SkiaSharp.SKPoint(info.Width / 2, info.Height / 2);
            float radius = Math.Min(info.Width / 2, info.Height / 2) ;

            // With radius 40, arm is 32 and the stroke width w is about 6.67.
            float arm = radius *0.8f;
            float w = radius / 6f;

            // Both keys must exist in the application resources and hold a Color, or the lookup or
            // the cast throws during painting.
            SkiaSharp.SKColor color = ((Color)Application.Current.Resources["MediumTextColor"]).ToSKColor();
            SkiaSharp.SKColor bkg = ((Color)Application.Current.Resources["MediumBackgroundColor"]).ToSKColor();



            // Clearing with no color leaves the surface transparent, so only the disc and the X
            // show.
            canvas.Clear();

            using (var path = new SkiaSharp.SKPath())
            {
                path.AddCircle(center.X, center.Y, radius, SkiaSharp.SKPathDirection.Clockwise);


                SkiaSharp.SKPaint strokePaint = new SkiaSharp.SKPaint
                {
                    Style = SkiaSharp.SKPaintStyle.Fill,
                    Color = bkg,
                    IsAntialias = true,
                    
                };

                canvas.DrawPath(path, strokePaint);

            }

            using (SkiaSharp.SKPaint strokePaint = new SkiaSharp.SKPaint())
            {
                strokePaint.Style = SkiaSharp.SKPaintStyle.Stroke;
                strokePaint.Color = color;
                strokePaint.StrokeWidth = w;
                strokePaint.IsAntialias = true;
                strokePaint.StrokeCap = SkiaSharp.SKStrokeCap.Round;


                

                // a equals arm / (2√2), so each diagonal from (center − a) to (center + a) is
                // exactly arm long. With arm 32, a is about 11.31. The round caps add w/2 past
                // each end.
                float a = (float)Math.Sqrt(Math.Pow(arm, 2) / 8);

                canvas.DrawLine(new SkiaSharp.SKPoint(center.X-a, center.Y-a), new SkiaSharp.SKPoint(center.X+a, center.Y+a), strokePaint);
                canvas.DrawLine(new SkiaSharp.SKPoint(center.X-a, center.Y + a), new SkiaSharp.SKPoint(center.X + a, center.Y - a), strokePaint);

            }

            canvas.Save();
        }
    }
}
