using Xamarin.Forms;

namespace App2.Views
{
    public partial class DropInPage : ContentPage
    {
    }
}
