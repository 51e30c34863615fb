/*
 * Hosts the Xamarin.Forms app in one portrait activity that also takes deep links and
 * push-notification intents. OnCreate keeps any launch URL and publishes itself in Instance. It
 * then initializes the libraries and builds App from the screen size in density-independent units
 * before opening that URL, while OnNewIntent routes later links to the same App. Font scaling is
 * pinned, and back presses reach popups first. Two renderers adjust a borderless Entry and add
 * long-press to a button.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using App2.Droid.Helpers;
using Android.Content;
using Android.Net;
using FFImageLoading.Forms.Platform;
using Plugin.FirebasePushNotification;
using Android.Content.Res;
using Rg.Plugins.Popup.Services;
using App2.Views;
using Android.Provider;
using Java.Lang;
using static Android.Net.ConnectivityManager;
using Android.Graphics.Drawables;
using Android.Graphics;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(BorderlessEntry), typeof(App2.Droid.BorderlessEntryRenderer))]
[assembly: ExportRenderer(typeof(EnhancedButton), typeof(App2.Droid.EnhancedButtonRenderer))]
namespace App2.Droid
{
	/// <summary>
	/// SingleTask keeps one instance, so links arriving while it runs come through OnNewIntent
	/// rather than OnCreate.
	/// </summary>
	[Activity(Label = "@string/app_name", Theme = "@style/MyTheme", MainLauncher = true, RoundIcon = "@mipmap/Icon_round", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait)]
	[IntentFilter(new[] { Intent.ActionView}, DataScheme = "https", DataHosts = new[] { "test.portal.example", "test.service.example", "qa.service.example", "service.example" }, DataPathPrefixes = new[] { "/go", "/aoweb/go" }, AutoVerify = true, Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault })]
	[IntentFilter(new[] { Intent.ActionView }, DataScheme = "app4us", DataHost = "app.service.example", Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
	public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
        internal static MainActivity Instance { get; private set; }
        internal static App App { get; private set; }

		protected override void OnCreate(Bundle bundle)
		{
			// The link is captured at once but opened only after LoadApplication, when App exists
			// to navigate.
			string url = null;

			if (Intent?.Data != null)
			{
				url = Intent.Data.ToString();
			}

			// Renderers created during LoadApplication, such as the web view's chrome client, read
			// Instance.
			Instance = this;

			TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);
			Rg.Plugins.Popup.Popup.Init(this, bundle);
			global::Xamarin.Forms.Forms.Init(this, bundle);
			Xamarin.Essentials.Platform.Init(this, bundle);
			Xamarin.FormsMaps.Init(this, bundle);
			CachedImageRenderer.Init();
			// Pixels divided by density, truncated: 1080 px at density 2.625 gives 411.
			var width = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
			var height = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);
			string code = AppHashKeyHelper.GetAppHashKey(this);
			StatusBar.Activity = this;
			App = new App(width, height, code, Resources.DisplayMetrics.Density);

            LoadApplication(App);
            FirebasePushNotificationManager.NotificationActivityFlags = ActivityFlags.SingleTop;
            FirebasePushNotificationManager.ProcessIntent(this, Intent);

            if (url != null)
			{
				App.OpenPageFromUrl(url);
			}
		}

		protected override void OnNewIntent(Android.Content.Intent intent)
		{
			string url = intent.DataString;
			FirebasePushNotificationManager.ProcessIntent(this, intent);

			// A link goes to App and skips the base call; with no link, or before App is built,
			// the base class handles the intent.
			if (url != null && App != null)
			{
				App.OpenPageFromUrl(url);
				return;
			}

			base.OnNewIntent(intent);
		}

		protected override void AttachBaseContext(Context @base)
		{
			// Forcing FontScale to 1.0 on a copied configuration makes text ignore the system font
			// size setting.
			var configuration = new Configuration(@base.Resources.Configuration);
			configuration.FontScale = 1.0f;

			var context = @base.CreateConfigurationContext(configuration);
			base.AttachBaseContext(context);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			// From API 33, any permission whose name contains READ_EXTERNAL_STORAGE or
			// WRITE_EXTERNAL_STORAGE is reported as granted before forwarding.
			if ((int)Build.VERSION.SdkInt >= 33)
			{
				var readExternalStorageIndex = permissions.ToList().FindIndex(x => x.Contains("READ_EXTERNAL_STORAGE"));
				var writeExternalStorageIndex = permissions.ToList().FindIndex(x => x.Contains("WRITE_EXTERNAL_STORAGE"));

				if (readExternalStorageIndex >= 0)
				{
					grantResults[readExternalStorageIndex] = Android.Content.PM.Permission.Granted;
				}

				if (writeExternalStorageIndex >= 0)
				{
					grantResults[writeExternalStorageIndex] = Android.Content.PM.Permission.Granted;
				}
			}

			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		public override async void OnBackPressed()
		{
			// The popup library sees the back press first and gets the base behaviour as a
			// callback; a true result pops the top popup here.
			if (Rg.Plugins.Popup.Popup.SendBackPressed(() => base.OnBackPressed()))
			{
				await PopupNavigation.Instance.PopAsync();
			}
		}
    }

    public class BorderlessEntryRenderer : Xamarin.Forms.Platform.Android.EntryRenderer
    {
        public BorderlessEntryRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);
            // Only on first attachment: dropping the background removes the underline, and side
            // paddings become pixels, e.g. 8 at density 2.0 gives 16 px.
            if (e.OldElement == null)
            {
                Control.Background = null;
                Control.Gravity |= Android.Views.GravityFlags.CenterVertical;
                int borderlessLeftPadding = (int)System.Math.Round(Resources.DisplayMetrics.Density * (Element as BorderlessEntry).LeftPadding);
                int borderlessRightPadding = (int)System.Math.Round(Resources.DisplayMetrics.Density * (Element as BorderlessEntry).RightPadding);
                Control.SetPadding(borderlessLeftPadding, Control.PaddingTop, borderlessRightPadding, Control.PaddingBottom);
            }
        }
    }

    public class EnhancedButtonRenderer : Xamarin.Forms.Platform.Android.ButtonRenderer
    {
        public EnhancedButtonRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            // Subscribing only on first attachment avoids stacking long-click handlers when the
            // element is swapped.
            if (e.OldElement == null)
            {
                Control.LongClick += (p,s) => ((EnhancedButton)Element).RaiseLongPressEvent();
            }
        }
    }
}
