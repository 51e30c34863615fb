using Xamarin.Forms;

namespace App2.Views.NavigationBar
{
    /// <summary>
    /// A page's title in its navigation bar.
    /// </summary>
    public class TitleLabel : Label
    {
    }
}
