// Stand-in for Android.Content.Res and Android.Util.DisplayMetrics: the app's resources as the phone
// reports them (screen size and density from StandIn.Phone, the system dimensions it names).
namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
        }

        public Configuration(Configuration o)
        {
            FontScale = o.FontScale;
        }

        public float FontScale { get; set; } = 1.0f;
    }

    public class Resources : Java.Lang.Object
    {
        // The system's own dimension: android.R.dimen.status_bar_height.
        private const int StatusBarHeightId = 0x01050000;

        public Resources(Configuration configuration)
        {
            Configuration = configuration;
        }

        public Configuration Configuration { get; }

        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics
        {
            WidthPixels = StandIn.Phone.WidthPixels,
            HeightPixels = StandIn.Phone.HeightPixels,
            Density = StandIn.Phone.Density,
        };

        /// <summary>The id of a named resource, 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            return name == "status_bar_height" && defType == "dimen" && defPackage == "android" ? StatusBarHeightId : 0;
        }

        public int GetDimensionPixelSize(int id)
        {
            if (id == StatusBarHeightId)
            {
                return StandIn.Phone.StatusBarHeightPixels;
            }
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public class NotFoundException : System.Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }
}
