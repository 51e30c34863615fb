// Stand-in for Android.App: Activity and Application with the lifecycle Android calls (driven here by
// StandIn.Lifecycle), and the manifest attributes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        public Activity()
        {
            Window = new Android.Views.Window(this);
        }

        public Intent Intent { get; set; }

        public Android.Views.Window Window { get; }

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        /// <summary>The activity closes; its last screen stays on the stand-in screen until the run ends.</summary>
        public virtual void Finish()
        {
        }

        /// <summary>Runs the action on the main thread: at once when called there, else queued to the main loop.</summary>
        public void RunOnUiThread(Action action)
        {
            StandIn.MainLoop.Invoke(action);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        // What Android calls from inside the framework; StandIn.Lifecycle drives them.
        internal void PerformAttach(Context baseContext, Intent intent)
        {
            AttachBaseContext(baseContext);
            Intent = intent;
        }

        internal void PerformCreate(Bundle bundle)
        {
            OnCreate(bundle);
            Application.Notify(c => c.OnActivityCreated(this, bundle));
        }

        /// <summary>
        /// Only the application callbacks hear of the start here: this Activity has no OnStart to
        /// override, while Android calls onStart on the activity at this step.
        /// </summary>
        internal void PerformStart()
        {
            Application.Notify(c => c.OnActivityStarted(this));
        }

        internal void PerformResume()
        {
            OnResume();
            Application.Notify(c => c.OnActivityResumed(this));
        }

        internal void PerformPause()
        {
            // There is also no OnPause here, so a subclass is not told of the pause that Android
            // reports to it through onPause.
            Application.Notify(c => c.OnActivityPaused(this));
        }

        internal void PerformStop()
        {
            OnStop();
            Application.Notify(c => c.OnActivityStopped(this));
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }
    }

    public class Application : ContextWrapper
    {
        private static readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        /// <summary>The application context: the running Application (set when the phone creates it).</summary>
        public static Context Context { get; internal set; }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            callbacks.Remove(callback);
        }

        internal static void Notify(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in callbacks.ToArray())
            {
                call(callback);
            }
        }

        /// <summary>
        /// No Perform method in this file raises OnActivityDestroyed or
        /// OnActivitySaveInstanceState, which Android calls when an activity is destroyed or saves
        /// its state.
        /// </summary>
        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityDestroyed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityStarted(Activity activity);

            void OnActivityStopped(Activity activity);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public string RoundIcon { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string[] DataHosts { get; set; }
        public string[] DataPathPrefixes { get; set; }
        public bool AutoVerify { get; set; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
