/*
 * Two empty subclasses of Xamarin.Forms ContentPage and TabbedPage, adding nothing to their bases.
 */
using Xamarin.Forms;

namespace App2.Views
{
	public class CustomContentPage : ContentPage
	{
		public CustomContentPage()
        {
        }
	}

    public class CustomTabbedPage : TabbedPage
    {
        public CustomTabbedPage()
        {

        }
    }
}
