using Xamarin.Forms;

namespace App2.Views.NavigationBar
{
    /// <summary>
    /// A page's navigation-bar content: the back or close button left, the title in the middle and
    /// a link, share icon or loader right, placed by their type as they are added.
    /// </summary>
    public class TitleViewGrid : Grid
    {
        public TitleViewGrid()
        {
            ColumnSpacing = 0;
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is TitleLabel)
            {
                SetColumn(child, 1);
            }
            else if (child is TitleLinkRight || child is TitleShareIconRight || child is TitleLoaderRight)
            {
                SetColumn(child, 2);
            }
        }

        /// <summary>
        /// The bar takes taps only while its page is shown, so a second tap on close during the
        /// page's way out does nothing.
        /// </summary>
        public void OnAppearing(object sender = null)
        {
            InputTransparent = false;
        }

        public void OnDisappearing(object sender = null)
        {
            InputTransparent = true;
        }
    }
}
