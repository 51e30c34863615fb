/*
 * Extends Entry with bindable left and right padding values and with links to a next and previous
 * view, so that finishing input in one entry moves focus to NextEntry. The Completed handler is
 * attached in OnPropertyChanged rather than in a constructor. OnNext and OnPrevious can also be
 * called directly to move focus forward or back.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace App2.Views
{
	public class BorderlessEntry : Entry
	{
		/// <summary>
		/// Both padding properties default to 0 and bind two-way.
		/// </summary>
		public static BindableProperty LeftPaddingProperty = BindableProperty.Create(nameof(LeftPadding), typeof(double), typeof(BorderlessEntry), default(double), BindingMode.TwoWay, null, HandleLeftPaddingPropertyChanged);

		public static BindableProperty RightPaddingProperty = BindableProperty.Create(nameof(RightPadding), typeof(double), typeof(BorderlessEntry), default(double), BindingMode.TwoWay, null, HandleRightPaddingPropertyChanged);

		public double LeftPadding
		{
			get { return (double)GetValue(LeftPaddingProperty); }
			set { SetValue(LeftPaddingProperty, value); }
		}

		public double RightPadding
		{
			get { return (double)GetValue(RightPaddingProperty); }
			set { SetValue(RightPaddingProperty, value); }
		}

		private static void HandleLeftPaddingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var entry = (BorderlessEntry)bindable;
			entry.LeftPadding = (double)newValue;
		}

		private static void HandleRightPaddingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var entry = (BorderlessEntry)bindable;
			entry.RightPadding = (double)newValue;
		}

		//Focus Entries

		public static readonly BindableProperty NextEntryProperty =
		BindableProperty.Create(nameof(NextEntry), typeof(View), typeof(Entry), null, BindingMode.TwoWay);

		public View NextEntry
		{
			get { return (View)GetValue(NextEntryProperty); }
			set { SetValue(NextEntryProperty, value); }
		}

		/// <summary>
		/// Each property change ensures a single handler is attached that moves focus to NextEntry
		/// when typing is completed.
		/// </summary>
		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			// Removing first makes repeated calls harmless: after ten property changes there is
			// still one subscription, so each Completed moves focus once rather than ten times.
			Completed -= HandleCompleted;
			Completed += HandleCompleted;
		}

		private void HandleCompleted(object sender, System.EventArgs e)
		{
			OnNext();
		}

		public void OnNext()
		{
			// If NextEntry is null nothing happens; otherwise focus is requested on that view,
			// which can be any View, not only an entry.
			NextEntry?.Focus();
		}

		public static readonly BindableProperty PreviousEntryProperty =
		   BindableProperty.Create(nameof(PreviousEntry), typeof(View), typeof(Entry), null, BindingMode.TwoWay);

		public View PreviousEntry
		{
			get { return (View)GetValue(PreviousEntryProperty); }
			set { SetValue(PreviousEntryProperty, value); }
		}

		public void OnPrevious()
		{
			// Same null rule as OnNext, moving focus back instead of forward.
			PreviousEntry?.Focus();
		}
	}

}
