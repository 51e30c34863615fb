// Stand-in for SkiaSharp.Views.Forms' SKCanvasView: a Forms view that, when it is asked to draw
// (InvalidateSurface, or when it gets its size or is shown), raises PaintSurface with a real SkiaSharp
// surface of the view's size, as the platform renderer would.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            Draw();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            Draw();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsVisibleProperty.PropertyName)
            {
                Draw();
            }
        }

        // Only a shown view with a size is drawn, like on the phone.
        private void Draw()
        {
            if (!IsVisible || Width <= 0 || Height <= 0)
            {
                return;
            }
            var info = new SKImageInfo((int)Math.Ceiling(Width), (int)Math.Ceiling(Height));
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        internal SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
