/*
 * Shows a view whose button click switches the app's tabbed main page back to its first tab.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoIssues : ContentView
    {
        public NoIssues()
        {
            InitializeComponent();
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
            TabbedPage tp = App.Current.MainPage as TabbedPage;
            // Setting CurrentPage to the first child selects and displays that tab.
            tp.CurrentPage = tp.Children[0];
        }
    }
}
