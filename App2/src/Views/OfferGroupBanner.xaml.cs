/*
 * Builds an offer-group banner by reading optional string settings from the group's setting list
 * and applying them to the XAML-defined labels, image, frame and text container. Each lookup
 * supplies a fallback, and unparsable numbers get fixed defaults. Layout options are applied as
 * RelativeLayout constraints, then text, font colours and an accessibility description are set.
 */
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OfferGroupBanner : ContentView
	{
		public OfferGroupBanner (_WELVOTRO.MobileCommon.OfferGroup group, string firstOfferBackgroundImage)
		{
			// Must run first: label1, label2, offerimage, frame and textContainer are created
			// here.
			InitializeComponent ();

			double largeFontSize = 15;
			string fontSizeStr = AppHelper.ValueForKey(group.SettingList, "BANNERFONTSIZE", "");
			if (!int.TryParse(fontSizeStr, out int fontSize)) {
				fontSize = 30;
			}
			// Any non-blank value enables the flag, so even "false" counts as set.
			bool fontSizesAreInverted = !string.IsNullOrWhiteSpace(AppHelper.ValueForKey(group.SettingList, "BANNERFONTSIZESINVERTED", ""));

			bool isImageAboveText = !string.IsNullOrWhiteSpace(AppHelper.ValueForKey(group.SettingList, "BANNERIMAGEABOVETEXT", ""))
				|| !string.IsNullOrWhiteSpace(AppHelper.ValueForKey(group.SettingList, "BANNERIMAGEABOVETEXT_BANNER", ""));

			// With no settings, label1 gets 15 and label2 gets 30; the inverted flag swaps them to
			// 30 and 15.
			label1.FontSize = fontSizesAreInverted ? fontSize : largeFontSize;
			label2.FontSize = fontSizesAreInverted ? largeFontSize : fontSize;

			string topMarginStr = AppHelper.ValueForKey(group.SettingList, "BANNERMARGINTOP", "");
			if (!int.TryParse(topMarginStr, out int topMarginPx)) {
				topMarginPx = 40;
			}

			if (isImageAboveText) {
				label1.Margin = 0;
				// The image height equals the top margin, and the text padding adds that margin,
				// e.g. margin 40 and padding 10 give a top padding of 50.
				RelativeLayout.SetHeightConstraint(offerimage, Constraint.Constant(topMarginPx));
                double padding = (double)Application.Current.Resources["HomePagePadding"];
				textContainer.Padding = new Thickness(padding, topMarginPx + padding, padding, padding);
			} else {
				label1.Margin = new Thickness(0, topMarginPx, 0, 0);
			}

			string rightWidthStr = AppHelper.ValueForKey(group.SettingList, "BANNERIMAGEFITRIGHTWIDTH", "");
			// A width of zero or an unparsable value leaves the image at its XAML layout.
			if (int.TryParse(rightWidthStr, out int rightPx) && rightPx != 0) {
				offerimage.Aspect = Aspect.AspectFit;
				RelativeLayout.SetWidthConstraint(offerimage, Constraint.Constant(rightPx));
				// This pins the image to the right edge, e.g. a parent width of 400 and a setting
				// of 120 give x = 280.
				RelativeLayout.SetXConstraint(offerimage, Constraint.RelativeToParent((parent) => parent.Width - rightPx));
			}

			string bottomMarginStr = AppHelper.ValueForKey(group.SettingList, "BANNERMARGINBOTTOM", "");
			if (!int.TryParse(bottomMarginStr, out int bottomMarginPx)) {
				bottomMarginPx = 0;
			}
			// The negative top margin pulls label2 10 units up toward label1.
			label2.Margin = new Thickness(0, -10, 0, bottomMarginPx);

			string bgColorHexStr = AppHelper.ValueForKey(group.SettingList, "BANNERBGCOLOR", "");
			Color bgColor;
			if (!string.IsNullOrWhiteSpace(bgColorHexStr)) {
				try {
					bgColor = Color.FromHex(bgColorHexStr);
				} catch {
					bgColor = (Color)Application.Current.Resources["ImageBackgroundColor"];
				}
			} else {
				bgColor = (Color)Application.Current.Resources["ImageBackgroundColor"];
			}
			frame.BackgroundColor = bgColor;

			string opacityStr = AppHelper.ValueForKey(group.SettingList, "BANNERIMAGEOPACITY", "1.0");
			// Invariant culture makes "0.5" parse the same on any device locale; unparsable text
			// leaves the opacity unchanged.
			if (double.TryParse(opacityStr, NumberStyles.Any, CultureInfo.InvariantCulture, out double opacity)) {
				offerimage.Opacity = opacity;
			}

			string imagePath = AppHelper.ValueForKey(group.SettingList, "BANNERIMAGESOURCE", firstOfferBackgroundImage);
			offerimage.Source = imagePath;

			label1.Text = group.ShortDescription;
			label2.Text = group.LongDescription;

            // Only the key's presence matters here; its value is ignored, unlike the other flags.
            bool isFontInverted = group.SettingList.Any(m => m.Key == "BANNERFONTINVERTED" || m.Key == "BANNERFONTINVERTED_BANNER");
            AppHelper.SetFontColor(label1, isFontInverted, !isImageAboveText);
			AppHelper.SetFontColor(label2, isFontInverted, !isImageAboveText);

			AutomationProperties.SetIsInAccessibleTree(this, true);
			AutomationProperties.SetName(this, group.ShortDescription + ". " + group.LongDescription);
			AutomationProperties.SetHelpText(this, "Knapp");
		}
	}
}
