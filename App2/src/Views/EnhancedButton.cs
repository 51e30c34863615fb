/*
 * Adds a long-press event that outside code raises through RaiseLongPressEvent; the call does
 * nothing while the button is disabled.
 */
using Xamarin.Forms;

namespace App2.Views
{
    public class EnhancedButton : Button
    {
        public event System.EventHandler<System.EventArgs> LongPressEvent;

        public void RaiseLongPressEvent()
        {
            if (IsEnabled)
            {
                LongPressEvent?.Invoke(this, System.EventArgs.Empty);
            }
        }
    }
}
