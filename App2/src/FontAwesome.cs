using System.Collections.Generic;

namespace App2
{
    public static class FontAwesome
    {
        /// <summary>
        /// Font Awesome 4 code points whose icon sits at another code point in the Font Awesome 5
        /// fonts the app ships; mostly the former "-o" outline icons and renamed ones.
        /// </summary>
        private static readonly Dictionary<string, string> fa4To5 = new Dictionary<string, string>
        {
            { "f003", "f0e0" }, // envelope-o
            { "f006", "f005" }, // star-o
            { "f014", "f2ed" }, // trash-o
            { "f016", "f15b" }, // file-o
            { "f01a", "f358" }, // arrow-circle-o-down
            { "f01b", "f35b" }, // arrow-circle-o-up
            { "f01d", "f144" }, // play-circle-o
            { "f040", "f303" }, // pencil
            { "f045", "f14d" }, // share-square-o
            { "f046", "f14a" }, // check-square-o
            { "f05c", "f057" }, // times-circle-o
            { "f05d", "f058" }, // check-circle-o
            { "f087", "f164" }, // thumbs-o-up
            { "f088", "f165" }, // thumbs-o-down
            { "f08a", "f004" }, // heart-o
            { "f08e", "f35d" }, // external-link
            { "f096", "f0c8" }, // square-o
            { "f097", "f02e" }, // bookmark-o
            { "f0a2", "f0f3" }, // bell-o
            { "f0d6", "f3d1" }, // money
            { "f0e4", "f3fd" }, // dashboard
            { "f0e5", "f075" }, // comment-o
            { "f0e6", "f086" }, // comments-o
            { "f0ec", "f362" }, // exchange
            { "f0f5", "f2e7" }, // cutlery
            { "f0f6", "f15c" }, // file-text-o
            { "f0f7", "f1ad" }, // building-o
            { "f10a", "f3fa" }, // tablet
            { "f10b", "f3cd" }, // mobile
            { "f10c", "f111" }, // circle-o
            { "f114", "f07b" }, // folder-o
            { "f115", "f07c" }, // folder-open-o
            { "f11d", "f024" }, // flag-o
            { "f147", "f146" }, // minus-square-o
            { "f14c", "f360" }, // external-link-square
            { "f18e", "f35a" }, // arrow-circle-o-right
            { "f190", "f359" }, // arrow-circle-o-left
            { "f196", "f0fe" }, // plus-square-o
            { "f1d9", "f1d8" }, // paper-plane-o
            { "f1db", "f111" }, // circle-thin
            { "f219", "f3a5" }, // diamond
            { "f24a", "f249" }, // sticky-note-o
            { "f25b", "f25a" }, // hand-pointer-o
            { "f278", "f279" }, // map-o
            { "f27a", "f4ad" }, // commenting
            { "f27b", "f4ad" }, // commenting-o
            { "f283", "f09d" }, // credit-card-alt
            { "f29c", "f059" }, // question-circle-o
            { "f2b7", "f2b6" }, // envelope-open-o
            { "f2ba", "f2b9" }, // address-book-o
            { "f2bc", "f2bb" }, // address-card-o
            { "f2be", "f2bd" }, // user-circle-o
            { "f2c0", "f007" }, // user-o
            { "f2c3", "f2c2" }, // id-card-o
        };

        /// <summary>
        /// Takes a code point written in hex, e.g. "f0f7", and gives the hex code point of the same
        /// icon in Font Awesome 5, e.g. "f1ad"; code points that did not move come back as given.
        /// </summary>
        public static string TranslateUnicodeFrom4To5(string listItemIcon)
        {
            var key = listItemIcon.Trim().ToLowerInvariant();
            return fa4To5.TryGetValue(key, out var fa5) ? fa5 : key;
        }
    }
}
