/*
 * Starts Google Play services' SMS Retriever for the app's context, so a matching incoming SMS can
 * be delivered to the app without SMS read permission.
 */
using Android.App;
using Android.Gms.Auth.Api.Phone;
using Android.OS;
using Android.Views;
using Android.Widget;
using App2.Dependensies;
using App2.Interface;
using App2.UserControles;
using Xamarin.Forms;
using Application = Android.App.Application;

[assembly: Dependency(typeof(App2.Droid.Helpers.ListenToSms))]
namespace App2.Droid.Helpers
{
    public class ListenToSms : IListenToSmsRetriever
    {
        public void ListenToSmsRetriever()
        {
            SmsRetriever.GetClient(Application.Context).StartSmsRetriever();
        }
    }
}
