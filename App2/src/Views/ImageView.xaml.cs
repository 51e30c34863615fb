/*
 * Shows an image with an upload-progress overlay drawn with SkiaSharp: a dark veil with a round
 * window, a faint ring and a pie that grows clockwise from the top. Bindable properties drive it
 * from a view model. Changing StartUploading resets the overlay and loads Source, and
 * BeginUploadCommand runs once the image has loaded. Each Progress change redraws the pie, and a
 * value of 100 plays an expanding fade-out, hides the canvas and runs UploadFinishedCommand. The
 * indicate methods set private drawing fields, and the paint handler reads them on each
 * InvalidateSurface.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Plugin.Media.Abstractions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageView : ContentView
    {
        #region Constructor

        public ImageView()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Bindable Properties

        /// <summary>
        /// Changing Source pushes the new value straight into the inner image control; it does not
        /// itself start an upload.
        /// </summary>
        public static BindableProperty SourceProperty = BindableProperty.Create(propertyName: "Source",
            returnType: typeof(ImageSource),
            declaringType: typeof(ImageView),
            defaultValue: default(ImageSource),
            propertyChanged: HandleSourcePropertyChanged);

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Each new value is passed through to the inner image control's CacheKeyFactory.
        /// </summary>
        public static BindableProperty CacheKeyFactoryProperty = BindableProperty.Create(propertyName: "CacheKeyFactory",
            returnType: typeof(ICacheKeyFactory),
            declaringType: typeof(ImageView),
            defaultValue: default(ICacheKeyFactory),
            propertyChanged: HandleCacheKeyFactoryPropertyChanged);

        public ICacheKeyFactory CacheKeyFactory
        {
            get => (ICacheKeyFactory)GetValue(CacheKeyFactoryProperty);
            set => SetValue(CacheKeyFactoryProperty, value);
        }

        /// <summary>
        /// Percent of upload done, expected from 0 to 100; the value 100 also starts the completion
        /// animation.
        /// </summary>
        public static BindableProperty ProgressProperty =
            BindableProperty.Create("Progress", typeof(int), typeof(ImageView), default(int), 
                propertyChanged: HandleProgressPropertyChanged);

        public int Progress
        {
            get => (int)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        /// <summary>
        /// Only changes matter: the handler ignores whether the new value is true or false.
        /// </summary>
        public static BindableProperty StartUploadingProperty =
            BindableProperty.Create("StartUploading", typeof(bool), typeof(ImageView), default(bool),
                propertyChanged: HandleStartUploadingPropertyChanged);

        public bool StartUploading
        {
            get => (bool)GetValue(StartUploadingProperty);
            set => SetValue(StartUploadingProperty, value);
        }

        /// <summary>
        /// True once the inner image control holds a source, whether or not that source has
        /// finished loading.
        /// </summary>
        public bool ImageIsLoaded => image.Source != null;

        public static readonly BindableProperty BeginUploadCommandProperty =
    BindableProperty.Create(
        "BeginUploadCommand",
        typeof(System.Windows.Input.ICommand),
        typeof(ImageView),
        defaultValue: null,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: HandleBeginUploadCommandPropertyChanged);

        /// <summary>
        /// Set by IndicateStartUpload and cleared only after the completion animation in
        /// IndicateDoneUpload.
        /// </summary>
        private bool upLoadingInProgress;
        public bool UpLoadingInProgress => upLoadingInProgress;

        public System.Windows.Input.ICommand BeginUploadCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(BeginUploadCommandProperty);
            set => SetValue(BeginUploadCommandProperty, value);
        }

        public static readonly BindableProperty BeginUploadCommandParameterProperty =
            BindableProperty.Create(
            "BeginUploadCommandParameter",
                typeof(object),
                typeof(ImageView),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: HandleBeginUploadCommandParameterPropertyChanged);

        public object BeginUploadCommandParameter
        {
            get => GetValue(BeginUploadCommandParameterProperty);
            set => SetValue(BeginUploadCommandParameterProperty, value);
        }

        /// <summary>
        /// Runs only when both the command and its parameter are set, so a null parameter
        /// suppresses the call even for a command that would accept null; CanExecute is not
        /// consulted.
        /// </summary>
        private void BeginUpload()
        {
            if (BeginUploadCommand == null || BeginUploadCommandParameter == null)
                return;

            BeginUploadCommand?.Execute(BeginUploadCommandParameter);
        }

        public static readonly BindableProperty UploadFinishedCommandProperty =
            BindableProperty.Create(
        "UploadFinishedCommand",
        typeof(System.Windows.Input.ICommand),
        typeof(ImageView),
        defaultValue: null,
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: HandleUploadFinishedCommandPropertyChanged);

        public System.Windows.Input.ICommand UploadFinishedCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(UploadFinishedCommandProperty);
            set => SetValue(UploadFinishedCommandProperty, value);
        }

        public static readonly BindableProperty UploadFinishedCommandParameterProperty =
            BindableProperty.Create(
            "UploadFinishedCommandParameter",
                typeof(object),
                typeof(ImageView),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: HandleUploadFinishedCommandParameterPropertyChanged);

        public object UploadFinishedCommandParameter
        {
            get => GetValue(UploadFinishedCommandParameterProperty);
            set => SetValue(UploadFinishedCommandParameterProperty, value);
        }

        /// <summary>
        /// Same rule as BeginUpload: skipped unless both the command and its parameter are
        /// non-null.
        /// </summary>
        private void UploadFinished()
        {
            if (UploadFinishedCommand == null || UploadFinishedCommandParameter == null)
                return;

            UploadFinishedCommand?.Execute(UploadFinishedCommandParameter);
        }
        #endregion Bindable Properties

        #region Functions
        public async Task Load(MediaFile photo)
        {
            await Load(photo.GetStream());
        }

        public async Task Load(Stream stream)
        {
            // The factory lambda returns the same Stream instance each time it is called rather
            // than opening a new one.
            await Load(ImageSource.FromStream(() => stream));
        }

        private async Task Load(ImageSource imageSource)
        {
            image.Source = imageSource;
            // Polls every 50 ms until the inner image finishes loading, so BeginUpload runs only
            // after loading ends; if loading never ends, this loop keeps waiting.
            while (image.IsLoading)
                await Task.Delay(50);

            BeginUpload();
        }

        public void Clear()
        {
            // Hides the overlay but leaves upLoadingInProgress and the drawing fields as they are.
            image.Source = null;
            canvasView.IsVisible = false;
        }

        /// <summary>
        /// Resets to an empty pie with full veil and ring alpha, then redraws and shows the canvas;
        /// because lastRenderedPercent becomes 0, a following Progress of 0 is skipped as
        /// unchanged.
        /// </summary>
        public void IndicateStartUpload()
        {
            upLoadingInProgress = true;
            lastRenderedPercent = 0;
            progress = 0f;
            lightColorAlpha = startLightColorAlpha;
            darkColorAlpha = startDarkColorAlpha;
            canvasView.InvalidateSurface();
            canvasView.IsVisible = true;
        }

        public async Task IndicateDoneUpload()
        {
            // Waits 100 ms after the last progress redraw before the expand animation starts.
            await Task.Delay(100);
            await ExpandAnimationLoop();
            canvasView.IsVisible = false;
            upLoadingInProgress = false;
            // The finished command runs only after the canvas is hidden and the flag is cleared,
            // so its handler sees UpLoadingInProgress as false.
            UploadFinished();
        }

        public void IndicateProgressUpload(int percent)
        {
            // Repeated percentages skip the redraw; the value is not clamped, so 150 gives
            // progress 1.5 and a 540 degree sweep, which the paint handler draws as a full light
            // circle.
            if (percent == lastRenderedPercent)
                return;

            // Example: 25 gives progress 0.25, a 90 degree sweep.
            progress = percent / 100f;
            lastRenderedPercent = percent;
            canvasView.InvalidateSurface();
        }

        private async Task ExpandAnimationLoop()
        {
            const double scaleFinal = 1.8;
            const int lightAlphaFinal = 0;
            const int darkAlphaFinal = 0;
            const double animationInMilliseconds = 350.0;
            // Rates per millisecond: the scale grows 0.8/350, so at 175 ms the radius is 1.4 times
            // normal; dark alpha falls 180/350, about 0.514, reaching 90 at 175 ms, and light
            // alpha reaches 15.
            double scaleStep = (scaleFinal - 1) / animationInMilliseconds;
            double lightAlphaStep = (startLightColorAlpha - lightAlphaFinal) / animationInMilliseconds;
            double darkAlphaStep = (startDarkColorAlpha - darkAlphaFinal) / animationInMilliseconds;
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            // Each frame computes its values from elapsed time, so a slow frame skips ahead
            // instead of stretching the animation past 350 ms.
            while (stopwatch.Elapsed.TotalMilliseconds < animationInMilliseconds)
            {
                radiusScale = (float)(1.0 + (scaleStep * stopwatch.Elapsed.TotalMilliseconds));
                // Elapsed time is sampled again after the loop test, so it can pass 350 ms
                // slightly; Math.Max keeps the alpha from going negative.
                lightColorAlpha = Math.Max(0, startLightColorAlpha - Convert.ToInt32(lightAlphaStep * stopwatch.Elapsed.TotalMilliseconds));
                darkColorAlpha = Math.Max(0, startDarkColorAlpha - Convert.ToInt32(darkAlphaStep * stopwatch.Elapsed.TotalMilliseconds));
                canvasView.InvalidateSurface();
                // About 33 ms between frames, roughly 30 frames per second.
                await Task.Delay(TimeSpan.FromSeconds(1.0 / 30.0));
            }
            stopwatch.Stop();
            // Restores the normal radius and leaves both colours fully transparent, so later
            // paints show nothing until IndicateStartUpload resets the alphas.
            radiusScale = 1f;
            lightColorAlpha = 0;
            darkColorAlpha = 0;
        }
        #endregion Functions

        #region Canvas
        /// <summary>
        /// Starting alpha values (0 to 255) for the light ring and pie and for the dark veil;
        /// ExpandAnimationLoop fades both from these to 0.
        /// </summary>
        private int startLightColorAlpha = 30;
        private int startDarkColorAlpha = 180;
        private int lightColorAlpha;
        private int darkColorAlpha;

        /// <summary>
        /// Base radius as a fraction of half the shorter canvas side; radiusScale multiplies it
        /// during the expand animation.
        /// </summary>
        private float radiusRatio = 0.67f;
        private float radiusScale = 1f;

        /// <summary>
        /// progress is the fraction that sets the pie sweep; lastRenderedPercent is the integer
        /// percent it came from, used to skip repeats.
        /// </summary>
        private int lastRenderedPercent = 0;
        private float progress = 0f;

        /// <summary>
        /// Layers from back to front: a dark fill outside the circle, a light ring at its edge,
        /// then inside the ring a light wedge for the part done and a dark wedge for the rest.
        /// </summary>
        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;
            SKPoint center = new SKPoint(info.Width / 2, info.Height / 2);

            // Example: a 300x200 canvas gives min(150, 100) = 100, so at normal scale the radius
            // is 67, the stroke about 11.2 and the inner pie radius about 55.8.
            float radius = radiusScale * radiusRatio * Math.Min(info.Width / 2, info.Height / 2);
            float strokeWidth = radius / 6;
            float middleRadius = radius - strokeWidth;

            var darkColor = SKColors.Black.WithAlpha(Convert.ToByte(darkColorAlpha));
            var lightColor = SKColors.White.WithAlpha(Convert.ToByte(lightColorAlpha));

            canvas.Clear();

            //draw black remaining part
            using (var path = new SKPath())
            {

                path.AddCircle(center.X, center.Y, radius);
                var fillPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = darkColor,
                    IsAntialias = true
                };
                // InverseWinding fills everything outside the circle, so the veil darkens the
                // image around a clear round window.
                path.FillType = SKPathFillType.InverseWinding;
                canvas.DrawPath(path, fillPaint);
            }

            // -90 degrees starts the sweep at the top, and a positive sweep runs clockwise in
            // Skia's y-down coordinates.
            var startAngle = -90f;
            var sweepAngle = progress * 360f;

            //Draw full ring
            if (sweepAngle < 360)
            {
                // The ring is drawn only below full progress; at 360 degrees or more, the light
                // disc of full outer radius covers where the ring would be.
                using (var paint = new SKPaint())
                {
                    // Centres the stroke half a width inside radius so the ring's outer edge meets
                    // the veil's edge.
                    float ringRadius = radius - (strokeWidth / 2);
                    paint.Style = SKPaintStyle.Stroke;
                    paint.Color = lightColor;
                    paint.StrokeWidth = strokeWidth;
                    paint.IsAntialias = false;
                    canvas.DrawCircle(center, ringRadius, paint);
                }
            }

            if (sweepAngle > 0 && sweepAngle < 360)
            {
                // The pie's bounding square uses middleRadius, which keeps the wedges inside the
                // ring.
                SKRect rect = new SKRect(center.X - (middleRadius), center.Y - (middleRadius), center.X + (middleRadius), center.Y + (middleRadius));

                using (var path = new SKPath())
                {
                    path.MoveTo(center);
                    // With forceMoveTo false, ArcTo joins a line from the centre to the arc start,
                    // and Close returns to the centre, forming a wedge.
                    path.ArcTo(rect, startAngle, sweepAngle, false);
                    path.Close();

                    var fillPaint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        Color = lightColor,
                        IsAntialias = false
                    };
                    canvas.DrawPath(path, fillPaint);
                }

                using (var path = new SKPath())
                {
                    path.MoveTo(center);
                    // A negative sweep of sweepAngle - 360 runs counter-clockwise from the top
                    // over the remaining part; at 25% the light wedge sweeps 90 degrees and this
                    // one -270.
                    path.ArcTo(rect, startAngle, sweepAngle - 360, false);
                    path.Close();

                    var fillPaint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        Color = darkColor,
                        IsAntialias = true
                    };
                    canvas.DrawPath(path, fillPaint);
                }
            }
            else //Fully white/black circle
            {
                using (var path = new SKPath())
                {
                    // A sweep of 0 draws a dark inner disc inside the ring; 360 or more draws a
                    // light disc of the full outer radius.
                    path.AddCircle(center.X, center.Y, sweepAngle == 0 ? middleRadius : radius);

                    var fillPaint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        Color = sweepAngle == 0 ? darkColor : lightColor,
                        IsAntialias = true
                    };
                    canvas.DrawPath(path, fillPaint);
                }
            }

            canvas.Save();
        }
        #endregion Canvas

        #region Property Changers

        static void HandleSourcePropertyChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            var view = (ImageView)bindable;
            view.image.Source = (ImageSource)newValue;
        }

        private static async void HandleStartUploadingPropertyChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            var view = (ImageView)bindable;

            // The overlay is shown before the image loads; Load then runs BeginUploadCommand once
            // the current Source has finished loading.
            view.IndicateStartUpload();
            await view.Load(view.Source);
        }

        private static async void HandleProgressPropertyChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            var view = (ImageView)bindable;

            int newProgress = (int)newValue;
            view.IndicateProgressUpload(newProgress);
            // Only exactly 100 starts the completion sequence; other values only redraw the pie.
            if (newProgress == 100)
            {
                await view.IndicateDoneUpload();
            }
        }

        /// <summary>
        /// These handlers write each property back to itself. Setting a property to its
        /// current value does not raise another change, so this does not recurse.
        /// </summary>
        static void HandleBeginUploadCommandPropertyChanged(BindableObject bindable,
        object oldValue, object newValue)
        {
            var view = (ImageView)bindable;
            view.BeginUploadCommand = (System.Windows.Input.ICommand)newValue;
        }


        static void HandleBeginUploadCommandParameterPropertyChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            var view = (ImageView)bindable;
            view.BeginUploadCommandParameter = newValue;
        }

        static void HandleUploadFinishedCommandPropertyChanged(BindableObject bindable,
    object oldValue, object newValue)
        {
            var view = (ImageView)bindable;
            view.UploadFinishedCommand = (System.Windows.Input.ICommand)newValue;
        }


        static void HandleUploadFinishedCommandParameterPropertyChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            var view = (ImageView)bindable;
            view.UploadFinishedCommandParameter = newValue;
        }

        private static void HandleCacheKeyFactoryPropertyChanged(BindableObject bindable,
            object oldValue, object newValue)
        {
            var view = (ImageView)bindable;
            view.image.CacheKeyFactory = (ICacheKeyFactory)newValue;
        }
        #endregion Property Changers
    }
}
