// Stand-in for Xamarin.Essentials' Launcher: hands a link to the phone, which opens it in the app that
// takes it (StandIn.Phone.Open); with no such app on the phone, Android's ActivityNotFoundException.
using System;
using System.Threading.Tasks;
using Android.Content;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            if (!global::StandIn.Phone.Open(uri.AbsoluteUri))
            {
                return Task.FromException(new ActivityNotFoundException("No app on the phone opens " + uri.AbsoluteUri));
            }
            return Task.CompletedTask;
        }
    }
}
