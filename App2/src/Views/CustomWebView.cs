/*
 * A WebView subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace App2.Views
{
    public class CustomWebView : WebView
    {
    }
}
