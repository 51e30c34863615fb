/*
 * Adds press and long-press events to a BoxView; code outside the class triggers them through the
 * two Raise methods.
 */
using System;
using Xamarin.Forms;

namespace App2.Views
{
	public class BoxViewWithLongPressGesture : BoxView
	{
		public event EventHandler<EventArgs> PressEvent;
		public event EventHandler<EventArgs> LongPressEvent;

		public void RaisePressEvent()
		{
			// While disabled, the box raises neither event.
			if (this.IsEnabled)
				PressEvent?.Invoke(this, EventArgs.Empty);
		}

		public void RaiseLongPressEvent()
		{
			if (this.IsEnabled)
				LongPressEvent?.Invoke(this, EventArgs.Empty);
		}
	}
}
