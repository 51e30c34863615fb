// Stand-in for Android.Content.Context and ContextWrapper: the app's view of the phone (resources,
// package, starting other activities). Answers come from StandIn.Phone.
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        private Resources resources;

        public virtual Resources Resources => resources ?? (resources = new Resources(new Configuration()));

        public virtual string PackageName => StandIn.Phone.PackageName;

        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo { Uid = StandIn.Phone.AppUid, PackageName = PackageName };

        public virtual PackageManager PackageManager => new PackageManager();

        /// <summary>Hands the intent to the phone, which records it and opens its link (StandIn.Phone.StartActivity).</summary>
        public virtual void StartActivity(Intent intent)
        {
            StandIn.Phone.StartActivity(intent);
        }

        public virtual Context CreateConfigurationContext(Configuration overrideConfiguration)
        {
            return new Context { resources = new Resources(overrideConfiguration) };
        }
    }

    public class ContextWrapper : Context
    {
        public Context BaseContext { get; private set; }

        protected virtual void AttachBaseContext(Context @base)
        {
            BaseContext = @base;
        }

        public override Resources Resources => BaseContext?.Resources ?? base.Resources;

        public override Context CreateConfigurationContext(Configuration overrideConfiguration)
        {
            return BaseContext?.CreateConfigurationContext(overrideConfiguration) ?? base.CreateConfigurationContext(overrideConfiguration);
        }
    }
}
