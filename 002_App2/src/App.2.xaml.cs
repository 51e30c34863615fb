using System;

using _WELVOTRO.MobileCommon;

using MvvmHelpers;

using Plugin.FirebasePushNotification;

using Xamarin.Forms;



namespace App2

{



    public class UnitWithFavourite 

    {

        /// <summary>
        /// Both flags start false; an item counts as favourite or listed only once set.
        /// </summary>
        public bool IsFavourite { get; set; } = false;

        public bool IsListed { get; set; } = false;

        public Unit Unit { get; set; }

    }

    public class TimeTypeMap

    {

        public string Name { get; set; }

        public string Icon { get; set; }

    }

    public class AppLaunchData
    {
        public AppLaunchData()
        {
        }
        public _WELVOTRO.MobileCommon.eAppLaunchAction appLaunchAction { get; set; }
        public string[] IDs { get; set; }
        public string url { get; set; }
    }



    public partial class App : Application

    {

        /// <summary>
        /// Initialised with an empty delegate so raising it never throws on null, even when no
        /// subscriber has attached.
        /// </summary>
        public static event EventHandler onResumeEvent = delegate { };



    }

}
