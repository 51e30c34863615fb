// The Android build's resource ids for Resources/ (what it generates as Resource.designer.cs), made with
// Debian's aapt (packages aapt, android-framework-res) from copies of the resource files with lower-case
// names, as the Android build hands them to aapt:
//   aapt package -f -m -J gen -S res -M AndroidManifest.xml -I /usr/share/android-framework-res/framework-res.apk
// The names keep the files' own case, as the Android build's Resource class does.
namespace App2.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int shadow_bck = 0x7f020000;
		}

		public partial class Id
		{
			public const int sliding_tabs = 0x7f070000;
			public const int toolbar = 0x7f070001;
		}

		public partial class Layout
		{
			public const int Tabbar = 0x7f040000;
			public const int Toolbar = 0x7f040001;
		}

		public partial class Mipmap
		{
			public const int Icon_round = 0x7f030000;
		}

		public partial class String
		{
			public const int app_name = 0x7f050000;
		}

		public partial class Style
		{
			public const int MyTheme = 0x7f060000;
			public const int TitleDoneButton = 0x7f060002;
			public const int TitleLabelStyle = 0x7f060001;
		}
	}
}
