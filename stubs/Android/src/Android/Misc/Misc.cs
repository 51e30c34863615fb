// Stand-in for the small parts of Mono.Android and Play services 003 names: manifest permission names,
// telephony, the SMS retriever, and namespaces 003 imports without using anything from them.
using Android.Content;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
        }
    }
}

namespace Android.Telephony
{
    public enum PhoneType
    {
        None = 0,
        Gsm = 1,
    }

    public class TelephonyManager : Java.Lang.Object
    {
        public static TelephonyManager FromContext(Context context)
        {
            return new TelephonyManager();
        }

        public PhoneType PhoneType => StandIn.Phone.HasTelephony ? PhoneType.Gsm : PhoneType.None;
    }
}

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
    }
}

namespace Android.Gms.Auth.Api.Phone
{
    public static class SmsRetriever
    {
        public static SmsRetrieverClient GetClient(Context context)
        {
            return new SmsRetrieverClient();
        }
    }

    public class SmsRetrieverClient : Java.Lang.Object
    {
        /// <summary>Starts the phone listening for the app's one-time-code SMS; no SMS comes to this phone.</summary>
        public Android.Gms.Tasks.Task StartSmsRetriever()
        {
            return new Android.Gms.Tasks.Task();
        }
    }
}

namespace Android.Animation
{
    internal static class Namespace
    {
    }
}

namespace Android.Bluetooth
{
    internal static class Namespace
    {
    }
}

namespace Android.Provider
{
    internal static class Namespace
    {
    }
}
