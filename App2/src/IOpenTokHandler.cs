using System;
using System.Collections.Generic;

namespace App2
{
    /// <summary>
    /// The video meeting session: connects, publishes the local camera and microphone into the
    /// local stream container and reports the other participants' connections and streams
    /// (VideoConnectionEventArgs, RaisedHandEventArgs, AudioInfoEventArgs).
    /// </summary>
    public interface IOpenTokHandler
    {
        event Action OnSubscriberConnected;
        event Action OnSessionEnded;
        event EventHandler OnNewStream;
        event EventHandler OnDropStream;
        event EventHandler OnNewConnection;
        event EventHandler OnDropConnection;
        event EventHandler OnRaisedHand;
        event EventHandler OnAudioInfo;
        event EventHandler OnForceMute;

        void SetData(string openTokAPIKey, string openTokSessionID, string openTokToken, string tempLocalDisplayName);
        void SetLocalStreamContainer(object streamContainer);
        void InitNewSession();
        void EndSession();
        void SwapCamera();
        void SetRaisedHandStatus(bool raisedHand);
        void SubscribeToNextStreamInQueue();
        List<string> TurnVideosOnOrOffBasedOnPrio(List<ConnectionPriority> connectionList);
        void ToggleZoomForConnection(string connectionID);
        void UpdateZoomForConnections(List<string> connectionIDsForZoomOut);
        void TemporarilyZoomInForConnections(List<string> connectionIDsForTemporarilyZoomIn);
        void SetAudioPublishingEnabled(bool micOn);
        void SetVideoPublishingEnabled(bool videoOn);
    }
}
