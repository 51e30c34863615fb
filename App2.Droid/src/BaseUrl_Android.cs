/*
 * Gives shared code the file URL root of the app's bundled Android assets.
 */
[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.BaseUrl_Android))]
namespace App2.Droid
{
    public class BaseUrl_Android : IBaseUrl
    {
        public string Get() => "file:///android_asset/";
    }
}
