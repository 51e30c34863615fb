/*
 * Subclasses the Xamarin.Forms SearchBar without adding any members or behavior of its own.
 */
using Xamarin.Forms;

namespace App2.Views
{
    public class ExtendedSearchBar : SearchBar{
        public ExtendedSearchBar() { }
    }
}
