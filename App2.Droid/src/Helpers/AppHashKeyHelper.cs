using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Android.Content.PM;

namespace App2.Droid.Helpers
{
    /// <summary>
    /// The app's hash for the SMS retriever: an SMS that ends with it is handed to this app. It is the
    /// first 11 characters of the base64 of the first 9 bytes of SHA-256 over "package signature".
    /// </summary>
    public static class AppHashKeyHelper
    {
        public static string GetAppHashKey(Context context)
        {
            string packageName = context.PackageName;
            string signature = context.PackageManager.GetPackageInfo(packageName, PackageInfoFlags.Signatures).Signatures.First().ToCharsString();

            using (var sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(packageName + " " + signature));
                return Convert.ToBase64String(hash.Take(9).ToArray()).Substring(0, 11);
            }
        }
    }
}
