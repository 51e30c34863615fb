// Stand-in for the video SDK's publisher: the phone's camera and microphone sent into the session.
// Its view is where the own picture is drawn (the app puts it in a VideoStreamView's container);
// what it publishes, and which camera, is told to the video service.
using Android.Content;
using Android.Views;

namespace Com.Opentok.Android
{
    public class Publisher
    {
        private bool publishAudio = true;
        private bool publishVideo = true;

        /// <summary>The name is the stream's; the stand-in's participants are named by their connection data.</summary>
        public Publisher(Context context, string name)
        {
            View = new View(context);
        }

        public View View { get; }

        internal Session Session { get; set; }

        public bool PublishAudio
        {
            get => publishAudio;
            set
            {
                publishAudio = value;
                Session?.SendPublisherState();
            }
        }

        public bool PublishVideo
        {
            get => publishVideo;
            set
            {
                publishVideo = value;
                Session?.SendPublisherState();
            }
        }

        /// <summary>"front" or "back".</summary>
        internal string Camera { get; private set; } = "front";

        /// <summary>Switches to the phone's next camera.</summary>
        public void CycleCamera()
        {
            Camera = Camera == "front" ? "back" : "front";
            Session?.SendPublisherState();
        }
    }
}
