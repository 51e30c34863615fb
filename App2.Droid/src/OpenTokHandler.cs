/*
 * Wires one OpenTok session to the app: SetData stores the credentials and resets the microphone
 * and camera choices, SetLocalStreamContainer gives the place for the own video, and
 * InitNewSession connects using both, so they must be called first. Once the session is connected,
 * the publisher is created and published. Each received stream gets a Subscriber keyed by its
 * connection ID. The subscriber, audio and zoom maps are shared by the stream, signal, priority
 * and zoom methods. EndSession detaches everything and empties them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Com.Opentok.Android;
using Application = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(App2.Droid.OpenTokHandler))]
namespace App2.Droid
{
    /// <summary>
    /// The video meeting through the OpenTok SDK: publishes the camera and microphone into the
    /// local stream container, subscribes to the others' streams (each in a container of its own
    /// for a VideoStreamView) and reports connections, streams, raised hands, audio and forced mute.
    /// </summary>
    public class OpenTokHandler : IOpenTokHandler
    {
        /// <summary>At most this many videos are received at once; the rest get audio only.</summary>
        const int MaxVideosShown = 4;

        /// <summary>
        /// Read only when InitNewSession creates and connects the session, so a later SetData
        /// changes nothing until the next InitNewSession.
        /// </summary>
        string apiKey;
        string sessionID;
        string token;
        string localDisplayName;
        /// <summary>
        /// Remembered apart from the publisher, so a choice made before the session connects is
        /// applied when Session_Connected creates the publisher; SetData resets both to on.
        /// </summary>
        bool audioOn;
        bool videoOn;
        /// <summary>
        /// Null when the object given is not a FrameLayout; the ?. calls then leave the own video
        /// unshown instead of failing.
        /// </summary>
        FrameLayout localStreamContainer;
        Session session;
        Publisher publisher;
        /// <summary>
        /// One entry per connection ID; a second stream from the same connection replaces the entry
        /// through the indexer.
        /// </summary>
        readonly Dictionary<string, Subscriber> subscribers = new Dictionary<string, Subscriber>();
        /// <summary>
        /// Filled on the first audio level update of a connection and removed when its stream
        /// drops.
        /// </summary>
        readonly Dictionary<string, AudioInfo> audioInfos = new Dictionary<string, AudioInfo>();
        // Connections the user double-tapped to see the whole picture instead of a filled view.
        readonly HashSet<string> zoomedOut = new HashSet<string>();

        public event Action OnSubscriberConnected;
        /// <summary>
        /// Raised on both a disconnect and a session error; the listener can't tell them apart.
        /// </summary>
        public event Action OnSessionEnded;
        public event EventHandler OnNewStream;
        public event EventHandler OnDropStream;
        public event EventHandler OnNewConnection;
        public event EventHandler OnDropConnection;
        public event EventHandler OnRaisedHand;
        public event EventHandler OnAudioInfo;
        public event EventHandler OnForceMute;

        public void SetData(string openTokAPIKey, string openTokSessionID, string openTokToken, string tempLocalDisplayName)
        {
            apiKey = openTokAPIKey;
            sessionID = openTokSessionID;
            token = openTokToken;
            localDisplayName = tempLocalDisplayName;
            audioOn = true;
            videoOn = true;
        }

        public void SetLocalStreamContainer(object streamContainer)
        {
            localStreamContainer = streamContainer as FrameLayout;
        }

        public void InitNewSession()
        {
            // Detaches and clears any earlier session first, so its events can't reach this
            // handler or mix with the new one's maps.
            EndSession();
            session = new Session(Application.Context, apiKey, sessionID);
            session.Connected += Session_Connected;
            session.Disconnected += Session_Ended;
            session.Error += Session_Ended;
            session.ConnectionCreated += Session_ConnectionCreated;
            session.ConnectionDestroyed += Session_ConnectionDestroyed;
            session.StreamReceived += Session_StreamReceived;
            session.StreamDropped += Session_StreamDropped;
            session.SignalReceived += Session_SignalReceived;
            // Publishing waits for the Connected event (Session_Connected), since a session must
            // be connected before Publish.
            session.Connect(token);
        }

        public void EndSession()
        {
            // Without a session there are no subscribers or publisher to clear, since both are
            // only made from session events.
            if (session == null)
            {
                return;
            }
            // Handlers are removed before Disconnect, so events this session raises afterwards,
            // such as Disconnected, don't reach this handler or raise OnSessionEnded.
            session.Connected -= Session_Connected;
            session.Disconnected -= Session_Ended;
            session.Error -= Session_Ended;
            session.ConnectionCreated -= Session_ConnectionCreated;
            session.ConnectionDestroyed -= Session_ConnectionDestroyed;
            session.StreamReceived -= Session_StreamReceived;
            session.StreamDropped -= Session_StreamDropped;
            session.SignalReceived -= Session_SignalReceived;
            session.Disconnect();
            session = null;
            if (publisher != null)
            {
                // The publisher's view is taken out of the container so the next session's
                // publisher view doesn't sit beside it.
                localStreamContainer?.RemoveView(publisher.View);
                publisher = null;
            }
            subscribers.Clear();
            audioInfos.Clear();
            zoomedOut.Clear();
        }

        void Session_Connected(object sender, EventArgs e)
        {
            // Starts with the remembered audioOn and videoOn, e.g. a microphone turned off before
            // connecting stays off.
            publisher = new Publisher(Application.Context, localDisplayName) { PublishAudio = audioOn, PublishVideo = videoOn };
            localStreamContainer?.AddView(publisher.View);
            session.Publish(publisher);
        }

        void Session_Ended(object sender, EventArgs e)
        {
            OnSessionEnded?.Invoke();
        }

        void Session_ConnectionCreated(object sender, ConnectionEventArgs e)
        {
            OnNewConnection?.Invoke(this, new VideoConnectionEventArgs(e.Connection.Data, e.Connection.ConnectionId));
        }

        void Session_ConnectionDestroyed(object sender, ConnectionEventArgs e)
        {
            OnDropConnection?.Invoke(this, new VideoConnectionEventArgs(e.Connection.Data, e.Connection.ConnectionId));
        }

        void Session_StreamReceived(object sender, StreamEventArgs e)
        {
            // Captured by the lambdas below so each update is reported for this stream's
            // connection.
            var connectionID = e.Stream.Connection.ConnectionId;
            var subscriber = new Subscriber(Application.Context, e.Stream);
            subscriber.Connected += (s, a) => OnSubscriberConnected?.Invoke();
            // e.Stream is captured, so HasAudio is read again at each level update.
            subscriber.AudioLevelUpdated += (s, a) => AudioLevelUpdated(connectionID, a.AudioLevel, e.Stream.HasAudio);
            subscribers[connectionID] = subscriber;
            session.Subscribe(subscriber);

            // Each subscriber view gets its own new FrameLayout, handed out with the event for the
            // receiver to place.
            var streamContainer = new FrameLayout(Application.Context);
            streamContainer.AddView(subscriber.View);
            OnNewStream?.Invoke(this, new VideoConnectionEventArgs(e.Stream.Connection.Data, connectionID) { StreamContainer = streamContainer });
        }

        void Session_StreamDropped(object sender, StreamEventArgs e)
        {
            var connectionID = e.Stream.Connection.ConnectionId;
            // Only a known subscriber is unsubscribed; the audio entry and the event follow either
            // way.
            if (subscribers.TryGetValue(connectionID, out var subscriber))
            {
                subscribers.Remove(connectionID);
                session.Unsubscribe(subscriber);
            }
            audioInfos.Remove(connectionID);
            OnDropStream?.Invoke(this, new VideoConnectionEventArgs(e.Stream.Connection.Data, connectionID));
        }

        /// <summary>
        /// "raisedHand" ("true"/"false") from another participant; "forceMute" from the meeting's
        /// moderator turns the microphone off. The own signals come back and are skipped.
        /// </summary>
        void Session_SignalReceived(object sender, SignalEventArgs e)
        {
            // Signals with no connection and the own signals, matched by this session's connection
            // ID, are ignored.
            if (e.Connection == null || e.Connection.ConnectionId == session.Connection.ConnectionId)
            {
                return;
            }
            if (e.Type == "raisedHand")
            {
                // Any data other than exactly "true" counts as a lowered hand.
                OnRaisedHand?.Invoke(this, new RaisedHandEventArgs(e.Data == "true", e.Connection.ConnectionId));
            }
            else if (e.Type == "forceMute")
            {
                // Goes through SetAudioPublishingEnabled so audioOn also stays off for a publisher
                // created later.
                SetAudioPublishingEnabled(false);
                OnForceMute?.Invoke(this, new ForceMuteEventArgs());
            }
        }

        void AudioLevelUpdated(string connectionID, float audioLevel, bool hasAudio)
        {
            if (!audioInfos.TryGetValue(connectionID, out var audioInfo))
            {
                audioInfos[connectionID] = audioInfo = new AudioInfo();
            }
            // OnAudioInfo is raised only when AudioInfo.Update returns true, not on every level
            // update.
            if (audioInfo.Update(audioLevel, hasAudio))
            {
                OnAudioInfo?.Invoke(this, new AudioInfoEventArgs(audioInfo.IsSpeaking, audioInfo.HasAudio, connectionID));
            }
        }

        public void SwapCamera()
        {
            // No effect before the session is connected, as there is no publisher yet.
            publisher?.CycleCamera();
        }

        public void SetRaisedHandStatus(bool raisedHand)
        {
            // No effect without a session; the other side reads the data as "true" or "false".
            session?.SendSignal("raisedHand", raisedHand ? "true" : "false");
        }

        public void SubscribeToNextStreamInQueue()
        {
            // Android subscribes to each stream as it arrives (Session_StreamReceived); none waits.
        }

        /// <summary>
        /// The highest-priority connections that send video get it, up to MaxVideosShown; returns
        /// the connections whose video is shown.
        /// </summary>
        public List<string> TurnVideosOnOrOffBasedOnPrio(List<ConnectionPriority> connectionList)
        {
            // Connections without a subscriber or with no video are dropped, the rest ordered by
            // weight and cut to four. E.g. weights A 3, B 9, C 5, D 1, E 7 give B, E, C, A; D gets
            // no video.
            var shown = connectionList
                .Where(m => subscribers.TryGetValue(m.ConnectionID, out var subscriber) && subscriber.Stream.HasVideo)
                .OrderByDescending(m => m.PriorityWeightExclIsShowingVideo)
                .Take(MaxVideosShown)
                .Select(m => m.ConnectionID)
                .ToList();
            foreach (var subscriber in subscribers)
            {
                // Every subscriber is set, including ones missing from connectionList, which lose
                // their video.
                subscriber.Value.SubscribeToVideo = shown.Contains(subscriber.Key);
            }
            return shown;
        }

        public void ToggleZoomForConnection(string connectionID)
        {
            // Remove returns false when the ID was absent, so this toggles: present is removed,
            // absent is added.
            if (!zoomedOut.Remove(connectionID))
            {
                zoomedOut.Add(connectionID);
            }
            UpdateZoomForConnections(new List<string> { connectionID });
        }

        public void UpdateZoomForConnections(List<string> connectionIDsForZoomOut)
        {
            foreach (var connectionID in connectionIDsForZoomOut)
            {
                if (subscribers.TryGetValue(connectionID, out var subscriber))
                {
                    // Fit for connections in zoomedOut, Fill for the rest; unknown IDs are
                    // skipped.
                    subscriber.Scale = zoomedOut.Contains(connectionID) ? VideoScale.Fit : VideoScale.Fill;
                }
            }
        }

        public void TemporarilyZoomInForConnections(List<string> connectionIDsForTemporarilyZoomIn)
        {
            foreach (var connectionID in connectionIDsForTemporarilyZoomIn)
            {
                if (subscribers.TryGetValue(connectionID, out var subscriber))
                {
                    // zoomedOut is left as it is, so the next UpdateZoomForConnections puts a
                    // zoomed-out connection back to Fit.
                    subscriber.Scale = VideoScale.Fill;
                }
            }
        }

        public void SetAudioPublishingEnabled(bool micOn)
        {
            // Stored even without a publisher, so Session_Connected applies it later.
            audioOn = micOn;
            if (publisher != null)
            {
                publisher.PublishAudio = micOn;
            }
        }

        public void SetVideoPublishingEnabled(bool videoOn)
        {
            // this. is needed because the parameter has the field's name.
            this.videoOn = videoOn;
            if (publisher != null)
            {
                publisher.PublishVideo = videoOn;
            }
        }
    }
}
