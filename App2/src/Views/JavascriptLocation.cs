/*
 * Plain data holder pairing a latitude and longitude with an error flag.
 */
namespace App2.Views
{
    internal class JavascriptLocation
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
        public bool isError { get; set; }
    }
}
