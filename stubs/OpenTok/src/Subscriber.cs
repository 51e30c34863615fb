// Stand-in for the video SDK's subscriber: receives another participant's stream into its view (the
// app puts it in a VideoStreamView's container), with or without the video, scaled to fill or fit,
// and reports the stream's audio level.
using System;
using Android.Content;
using Android.Views;

namespace Com.Opentok.Android
{
    public enum VideoScale
    {
        Fill,
        Fit,
    }

    public class Subscriber
    {
        public Subscriber(Context context, Stream stream)
        {
            Stream = stream;
            View = new View(context);
        }

        public Stream Stream { get; }

        public View View { get; }

        /// <summary>Whether the video is received; the audio always is.</summary>
        public bool SubscribeToVideo { get; set; } = true;

        public VideoScale Scale { get; set; } = VideoScale.Fill;

        /// <summary>The subscriber receives the stream.</summary>
        public event EventHandler Connected;

        /// <summary>The stream's audio level, 0 (silent) to 1.</summary>
        public event EventHandler<AudioLevelEventArgs> AudioLevelUpdated;

        internal void OnConnected()
        {
            Connected?.Invoke(this, EventArgs.Empty);
        }

        internal void OnAudioLevel(float level)
        {
            AudioLevelUpdated?.Invoke(this, new AudioLevelEventArgs(level));
        }
    }

    public class AudioLevelEventArgs : EventArgs
    {
        public AudioLevelEventArgs(float audioLevel)
        {
            AudioLevel = audioLevel;
        }

        public float AudioLevel { get; }
    }
}
