using System;
using Xamarin.Forms;

namespace App2
{
    /// <summary>
    /// The search field of the unit and offer lists. Its events carry the names the pages' XAML
    /// uses, and it always shows the placeholder "Sök".
    /// </summary>
    public class SearchBarEnhanced : SearchBar
    {
        public event EventHandler<TextChangedEventArgs> SearchBarTextChanged;
        public event EventHandler<FocusEventArgs> SearchBarFocused;
        public event EventHandler<FocusEventArgs> SearchBarUnFocused;

        public SearchBarEnhanced()
        {
            Placeholder = "Sök";
            BackgroundColor = Color.White;
            TextChanged += (sender, e) => SearchBarTextChanged?.Invoke(this, e);
            Focused += (sender, e) => SearchBarFocused?.Invoke(this, e);
            Unfocused += (sender, e) => SearchBarUnFocused?.Invoke(this, e);
        }
    }
}
