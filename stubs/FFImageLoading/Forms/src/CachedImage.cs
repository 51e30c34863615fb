// Stand-in for FFImageLoading.Forms' CachedImage: a Forms image view with the properties 002 sets.
// Setting Source loads it (through ImageService, which runs the source's own loader and keeps the result
// in its cache); IsLoading is true until that load has ended.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage),
                propertyChanged: (bindable, oldValue, newValue) => ((CachedImage)bindable).Load((ImageSource)newValue));

        /// <summary>
        /// The stub stores the loading placeholder but never shows it, whereas FFImageLoading shows
        /// it while the source loads.
        /// </summary>
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        /// <summary>
        /// The downsample settings, like Aspect, FadeAnimationEnabled and Transformations, are only
        /// stored here: ImageService keeps the bytes as read, while FFImageLoading resizes, fades
        /// and transforms the decoded image by them.
        /// </summary>
        public static readonly BindableProperty DownsampleHeightProperty =
            BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty DownsampleUseDipUnitsProperty =
            BindableProperty.Create(nameof(DownsampleUseDipUnits), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty FadeAnimationEnabledProperty =
            BindableProperty.Create(nameof(FadeAnimationEnabled), typeof(bool), typeof(CachedImage), true);

        public static readonly BindableProperty TransformationsProperty =
            BindableProperty.Create(nameof(Transformations), typeof(List<Work.ITransformation>), typeof(CachedImage),
                defaultValueCreator: bindable => new List<Work.ITransformation>());

        public static readonly BindableProperty CacheKeyFactoryProperty =
            BindableProperty.Create(nameof(CacheKeyFactory), typeof(ICacheKeyFactory), typeof(CachedImage));

        private int loadCount;

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public double DownsampleHeight
        {
            get => (double)GetValue(DownsampleHeightProperty);
            set => SetValue(DownsampleHeightProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        public bool DownsampleUseDipUnits
        {
            get => (bool)GetValue(DownsampleUseDipUnitsProperty);
            set => SetValue(DownsampleUseDipUnitsProperty, value);
        }

        public bool FadeAnimationEnabled
        {
            get => (bool)GetValue(FadeAnimationEnabledProperty);
            set => SetValue(FadeAnimationEnabledProperty, value);
        }

        public List<Work.ITransformation> Transformations
        {
            get => (List<Work.ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }

        public ICacheKeyFactory CacheKeyFactory
        {
            get => (ICacheKeyFactory)GetValue(CacheKeyFactoryProperty);
            set => SetValue(CacheKeyFactoryProperty, value);
        }

        /// <summary>
        /// FFImageLoading exposes IsLoading as a bindable property; here it is a plain property
        /// that raises no change notice, so a binding to it does not update.
        /// </summary>
        public bool IsLoading { get; private set; }

        private async void Load(ImageSource source)
        {
            var load = ++loadCount;
            IsLoading = source != null;
            if (source == null)
            {
                return;
            }
            try
            {
                await ImageService.LoadAsync(source, CacheKeyFactory?.GetKey(source, BindingContext));
            }
            catch (Exception)
            {
                // A source that fails to load leaves the view empty, as on the phone.
            }
            if (load == loadCount)
            {
                IsLoading = false;
            }
        }
    }

    /// <summary>Gives the cache key for an image source; the app supplies its own for sources it builds.</summary>
    public interface ICacheKeyFactory
    {
        string GetKey(ImageSource imageSource, object bindingContext);
    }
}
