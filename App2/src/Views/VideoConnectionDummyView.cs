/*
 * A plain BoxView that only adds a connection ID and two ghost flags.
 */
using System;
using Xamarin.Forms;

namespace App2.Views
{
    public class VideoConnectionDummyView : BoxView
    {
        public String ConnectionID { get; set; }
        public Boolean IsConnectionGhost { get; set; }
        public Boolean IsHiddenGhost { get; set; }
    }
}
