using Xamarin.Forms;

namespace App2.UserControles
{
    /// <summary>
    /// A StackLayout drawn on a drop-shadow background.
    /// </summary>
    public class ShadowContainer : StackLayout
    {
    }
}
