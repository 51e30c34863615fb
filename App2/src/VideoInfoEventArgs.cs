/*
 * Reports, for one connection id, whether that connection has video.
 */
using System;

namespace App2
{
    public class VideoInfoEventArgs : EventArgs
    {
        public bool HasVideo { get; private set; }

        public string ConnectionID { get; private set; }

        public VideoInfoEventArgs(bool hasVideo, string connectionID)
        {
            HasVideo = hasVideo;
            this.ConnectionID = connectionID;
        }
    }
}
