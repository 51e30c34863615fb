using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.BankID))]
namespace App2.Droid
{
    public class BankID : IBankID
    {
        public bool bankIDLogin(string url, int loginSessionType, string oldAndroidBankIDUrlFallback)
        {
            switch (loginSessionType)
            {
                case 2:
                    LoginByBankIDScheme(Uri.Parse(url), "com.verisec.mobile.frejaeid");
                    break;
                case 4:
                case 5:
                {
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 22)
                    {
                        // New BankID 2.5 login for Android 5.1 and above.
                        // This version of login only works on Android 5.1 and above, 
                        // but have the added benefit of working in pretty much all browsers,
                        // incognito and even WebViews that uses Google Chrome. 
                        LoginByHttpsScheme(url);
                    }
                    else
                    {
                        // Old BankID 2.5 login URL for Android 5.0 and below.
                        // This version of login works on Android 5.0 and below,
                        // but it does not work in incognito or on WebViews.
                        LoginByBankIDScheme(Uri.Parse(oldAndroidBankIDUrlFallback), "com.bankid.bus");
                    }

                    break;
                }
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(loginSessionType));
            }

            return true;
        }

        private void LoginByBankIDScheme(Uri paramUri, string packageName)
        {
            if (isPackageInstalled(packageName))
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetPackage(packageName);
                intent.SetData(paramUri);
                intent.AddFlags(ActivityFlags.NewTask);

                Application
                    .Context
                    .StartActivity(intent);
            }
            else
            {
                throw new ActivityNotFoundException();
            }
        }

        private void LoginByHttpsScheme(string url)
        {
            try
            {
                var launchIntent = new Intent();
                launchIntent.SetAction(Intent.ActionView);
                launchIntent.SetData(Uri.Parse(url));
                launchIntent.SetFlags(ActivityFlags.NewTask);

                Application.Context.StartActivity(launchIntent);
            }
            catch
            {
                throw new ActivityNotFoundException();
            }
        }
        private bool isPackageInstalled(string packagename)
        {
            var pm = Application.Context.PackageManager;
            try
            {
                pm.GetPackageInfo(packagename, PackageInfoFlags.Activities);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
