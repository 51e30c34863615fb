// Stand-in: the part of Android that creates the app's Application and activities and moves them through
// their lifecycle (the framework calls these protected methods on a phone; a host or test calls them here).
// Call from the main thread; pump StandIn.MainLoop afterwards.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace StandIn
{
    public static class Lifecycle
    {
        /// <summary>Creates the app's Application as Android does at process start (the (IntPtr, JniHandleOwnership)
        /// constructor), makes it the application context and calls OnCreate.</summary>
        public static T CreateApplication<T>() where T : Application
        {
            MainLoop.Attach();
            var application = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            Application.Context = application;
            application.OnCreate();
            return application;
        }

        /// <summary>Starts an activity: attaches it to the application context, hands it the intent (the launcher's
        /// MAIN intent, or a link's VIEW intent) and runs OnCreate, OnStart and OnResume.</summary>
        public static T Launch<T>(Intent intent = null, Bundle savedInstanceState = null) where T : Activity, new()
        {
            MainLoop.Attach();
            var activity = new T();
            activity.PerformAttach(Application.Context ?? new Context(), intent ?? new Intent(Intent.ActionMain).AddCategory("android.intent.category.LAUNCHER"));
            activity.PerformCreate(savedInstanceState);
            activity.PerformStart();
            activity.PerformResume();
            return activity;
        }

        /// <summary>A link for a running single-task activity: paused, handed the intent, resumed.</summary>
        public static void NewIntent(Activity activity, Intent intent)
        {
            activity.PerformPause();
            activity.PerformNewIntent(intent);
            activity.PerformResume();
        }

        /// <summary>A link as the phone hands it to the app: a VIEW intent with the link as its data.</summary>
        public static Intent ViewIntent(string uri)
        {
            return new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(uri)).AddCategory(Intent.CategoryBrowsable);
        }

        /// <summary>The back button.</summary>
        public static void Back(Activity activity)
        {
            activity.OnBackPressed();
        }

        /// <summary>The user leaves the app (home button): paused and stopped.</summary>
        public static void Leave(Activity activity)
        {
            activity.PerformPause();
            activity.PerformStop();
        }

        /// <summary>The user comes back to the app: started and resumed.</summary>
        public static void Return(Activity activity)
        {
            activity.PerformStart();
            activity.PerformResume();
        }
    }
}
