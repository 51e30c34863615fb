// Stand-in for Xamarin.Forms.Platform.Android's start-up: Forms.Init readies the real Xamarin.Forms core
// to run on this stand-in phone (platform services on the main loop, device info, system resources,
// and registration of the [ExportRenderer], [ExportEffect] and [Dependency] attributes), and
// ExportRendererAttribute names a renderer for an element type.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Readies the Xamarin.Forms core for this phone: Init hands Device its platform services,
    /// device info and phone idiom on every call, but registers the system styles and exported
    /// handlers only on the first call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            StandIn.MainLoop.Attach();
            Device.PlatformServices = new PlatformServices(activity);
            Device.Info = new DeviceInformation();
            // The idiom is always Phone here, whereas the real Init picks Tablet on large screens.
            Device.SetIdiom(TargetIdiom.Phone);
            if (!IsInitialized)
            {
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                // Only ExportRendererAttribute is passed; the real Init also passes
                // ExportCellAttribute and ExportImageSourceHandlerAttribute.
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
                IsInitialized = true;
            }
        }

        private class DeviceInformation : DeviceInfo
        {
            public DeviceInformation()
            {
                // Orientation stays Portrait, unlike the real device info, which follows the
                // device's configuration.
                CurrentOrientation = DeviceOrientation.Portrait;
            }

            public override Size PixelScreenSize => new Size(StandIn.Phone.WidthPixels, StandIn.Phone.HeightPixels);

            public override Size ScaledScreenSize => new Size(StandIn.Phone.WidthPixels / StandIn.Phone.Density, StandIn.Phone.HeightPixels / StandIn.Phone.Density);

            public override double ScalingFactor => StandIn.Phone.Density;
        }

        /// <summary>The system styles behind Device.Styles (TitleStyle, BodyStyle...), sized as GetNamedSize sizes them.</summary>
        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                void Add(string key, NamedSize size)
                {
                    var style = new Style(typeof(Label));
                    style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
                    resources[key] = style;
                }
                Add(Device.Styles.TitleStyleKey, NamedSize.Title);
                Add(Device.Styles.SubtitleStyleKey, NamedSize.Subtitle);
                Add(Device.Styles.BodyStyleKey, NamedSize.Body);
                Add(Device.Styles.CaptionStyleKey, NamedSize.Caption);
                Add(Device.Styles.ListItemTextStyleKey, NamedSize.Default);
                Add(Device.Styles.ListItemDetailTextStyleKey, NamedSize.Small);
                return resources;
            }
        }

        private class PlatformServices : IPlatformServices
        {
            private static readonly HttpClient http = new HttpClient();
            private readonly Context context;

            public PlatformServices(Context context)
            {
                this.context = context;
            }

            public bool IsInvokeRequired => !StandIn.MainLoop.IsMainThread;

            /// <summary>
            /// Always Light here; the real service reads the device's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action)
            {
                StandIn.MainLoop.Post(action);
            }

            public Ticker CreateTicker()
            {
                return new LoopTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            /// <summary>Material type-scale sizes, in dp.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                // Every name gives Color.Default here, where the real service maps names to
                // Android colours.
                return Color.Default;
            }

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                return new Storage(Path.Combine(StandIn.Phone.DataDirectory, "files"));
            }

            public void OpenUriAction(Uri uri)
            {
                var intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(uri.OriginalString)).SetFlags(ActivityFlags.NewTask);
                context.StartActivity(intent);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                StandIn.MainLoop.StartTimer(interval, callback);
            }

            public void QuitApplication()
            {
                (context as Android.App.Activity)?.Finish();
            }

            /// <summary>A native view's size for its content: text by length and font size, anything else its requests.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Estimates from text instead of measuring the native view as the real service
                // does: 10 characters at font 14 give 10×14×0.55 = 77 dp wide; under a 50 dp
                // constraint that wraps to 2 lines, 50 wide and 2×14×1.3 = 36.4 high.
                string text = (view as Label)?.FormattedText?.ToString() ?? (view as Label)?.Text ?? (view as Button)?.Text
                    ?? (view as Entry)?.Text ?? (view as Entry)?.Placeholder ?? (view as Editor)?.Text ?? "";
                double fontSize = (view as IFontElement)?.FontSize ?? 14;
                double width = view.WidthRequest >= 0 ? view.WidthRequest : text.Length * fontSize * 0.55;
                int lines = 1;
                if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
                {
                    lines = (int)Math.Ceiling(width / widthConstraint);
                    width = widthConstraint;
                }
                double height = view.HeightRequest >= 0 ? view.HeightRequest : (text.Length > 0 || view is Entry || view is Button ? lines * fontSize * 1.3 : 0);
                return new SizeRequest(new Size(width, height));
            }
        }

        /// <summary>Animation frames: a main-loop timer every 16 ms while Forms animates.</summary>
        private class LoopTicker : Ticker
        {
            private bool enabled;

            protected override void EnableTimer()
            {
                if (enabled)
                {
                    return;
                }
                enabled = true;
                StandIn.MainLoop.Animating = true;
                StandIn.MainLoop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (enabled)
                    {
                        SendSignals();
                    }
                    StandIn.MainLoop.Animating = enabled;
                    return enabled;
                });
            }

            protected override void DisableTimer()
            {
                enabled = false;
                StandIn.MainLoop.Animating = false;
            }
        }

        /// <summary>The app's own file store, a folder of the phone's storage.</summary>
        private class Storage : IIsolatedStorageFile
        {
            private readonly string root;

            public Storage(string root)
            {
                this.root = root;
                Directory.CreateDirectory(root);
            }

            private string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }
    }
}
