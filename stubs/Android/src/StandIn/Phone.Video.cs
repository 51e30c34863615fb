// Stand-in: the phone's setting for the video SDK (stubs/OpenTok): where its video service answers.
// The host sets it; the app and the SDK stand-in name no address themselves.
namespace StandIn
{
    public static partial class Phone
    {
        /// <summary>The video service's address, ending in "/" (the session's ID is added to it); null: no network for video.</summary>
        public static string VideoServiceUrl { get; set; }
    }
}
