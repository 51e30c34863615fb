/*
 * Gives a BoxView a bindable CollapsedHeight whose default is App.Current.SafeBottomPadding.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace App2.Views
{
	public class BoxViewKeyboardStretch : BoxView
	{
		/// <summary>
		/// That default is read once, when the class's static fields initialize, so App.Current
		/// must already be set by then and later changes to SafeBottomPadding aren't picked up.
		/// </summary>
		public static BindableProperty CollapsedHeightProperty = BindableProperty.Create(nameof(CollapsedHeight), typeof(double), typeof(BoxViewKeyboardStretch), App.Current.SafeBottomPadding, BindingMode.TwoWay, null, HandleCollapsedHeightPropertyChanged);

		public double CollapsedHeight
		{
			get { return (double)GetValue(CollapsedHeightProperty); }
			set { SetValue(CollapsedHeightProperty, value); }
		}

		private static void HandleCollapsedHeightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var blockBox = (BoxViewKeyboardStretch)bindable;
			blockBox.CollapsedHeight = (double)newValue;
		}
	}
}
