/*
 * Throttles audio samples to one per 250 ms, smooths the level, and reports changes in HasAudio or
 * IsSpeaking; AudioInfoEventArgs carries both flags with a connection ID.
 */
using System;

namespace App2
{
    public class AudioInfo
    {
        public bool HasAudio { get; private set; }
        public bool IsSpeaking { get; private set; }
        private DateTime updatedDateTime = DateTime.MinValue;
        private const float isSpeakingThreshold = 0.1f;
        private float movingAverageAudioLevel;
        /// <summary>
        /// These stay null until the first processed sample, so that sample always counts as a
        /// change.
        /// </summary>
        private bool? previousIsSpeaking = null;
        private bool? previousHasAudio = null;

        public bool Update(float audioLevel, bool hasAudio)
        {
            var updated = false;

            // Samples within 250 ms of the last processed one are ignored and return false; the
            // MinValue start lets the first call through.
            if (DateTime.Now.Subtract(updatedDateTime).TotalMilliseconds >= 250)
            {
                if (hasAudio)
                {
                    // Example: an average of 0 and a level of 0.5 give 0.15, which is above the
                    // 0.1 threshold, so IsSpeaking becomes true.
                    movingAverageAudioLevel = 0.7f * movingAverageAudioLevel + 0.3f * audioLevel;
                }
                else if (movingAverageAudioLevel > 0)
                {
                    // Without audio the average drops straight to zero rather than decaying.
                    movingAverageAudioLevel = 0;
                }

                IsSpeaking = movingAverageAudioLevel > isSpeakingThreshold;
                HasAudio = hasAudio;

                updated = !(previousHasAudio == HasAudio && previousIsSpeaking == IsSpeaking);

                previousHasAudio = HasAudio;
                previousIsSpeaking = IsSpeaking;

                updatedDateTime = DateTime.Now;
            }

            return updated;
        }

        /// <summary>
        /// Only the change baseline is cleared; the smoothed level and the throttle time are kept.
        /// </summary>
        public void Reset()
        {
            previousHasAudio = null;
            previousIsSpeaking = null;
        }
    }

    public class AudioInfoEventArgs : EventArgs
    {
        public bool IsSpeaking { get; private set; }
        public bool HasAudio { get; private set; }
        public string ConnectionID { get; private set; }

        public AudioInfoEventArgs(bool isSpeaking, bool hasAudio, string connectionID) : base()
        {
            IsSpeaking = isSpeaking;
            HasAudio = hasAudio;
            ConnectionID = connectionID;
        }
    }
}
