// Stand-in for Android.Net.Uri (a parsed link) and ConnectivityManager (named only by a using static).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;
        private readonly System.Uri parsed;

        private Uri(string text)
        {
            this.text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out parsed);
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public string Scheme => parsed?.Scheme ?? (text.Contains(":") ? text.Substring(0, text.IndexOf(':')) : null);

        public string Host => parsed != null && !string.IsNullOrEmpty(parsed.Host) ? parsed.Host : null;

        /// <summary>
        /// The path stays percent-encoded, as System.Uri.AbsolutePath gives it, unlike Android's
        /// getPath, which decodes it; PathSegments decodes each segment.
        /// </summary>
        public string Path => parsed?.AbsolutePath;

        public IList<string> PathSegments => (Path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(System.Uri.UnescapeDataString).ToList();

        public override string ToString()
        {
            return text;
        }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
    }
}
