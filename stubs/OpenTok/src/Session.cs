// Stand-in for the video SDK's session: connects to the video service (the phone's setting
// StandIn.Phone.VideoServiceUrl plus the session's ID) with the participant's token, publishes, and
// then asks the service every second who is in the meeting, what they publish and which signals were
// sent, reporting each change as the SDK does. Callbacks run on the thread that called Connect (the
// app's main thread), through its SynchronizationContext.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.Opentok.Android
{
    /// <summary>
    /// Unlike the SDK, which holds a live link to the video service, this session learns of
    /// participants, streams and signals only by polling, so each change is reported up to a second
    /// after it happens.
    /// </summary>
    public class Session
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly string sessionId;
        private readonly Dictionary<string, Connection> connections = new Dictionary<string, Connection>();
        private readonly Dictionary<string, Stream> streams = new Dictionary<string, Stream>();
        private readonly List<Subscriber> subscribers = new List<Subscriber>();
        private Publisher publisher;
        private string url;
        private int lastSignal = -1;
        private bool connected;
        private bool ended;

        /// <summary>
        /// The context and apiKey are ignored here, while the SDK needs the API key to reach the
        /// project the session belongs to.
        /// </summary>
        public Session(Context context, string apiKey, string sessionId)
        {
            this.sessionId = sessionId;
        }

        /// <summary>This phone's own connection, once connected.</summary>
        public Connection Connection { get; private set; }

        public event EventHandler Connected;

        public event EventHandler Disconnected;

        /// <summary>The session could not connect (no network, an unknown session, a token it doesn't know).</summary>
        public event EventHandler Error;

        public event EventHandler<ConnectionEventArgs> ConnectionCreated;

        public event EventHandler<ConnectionEventArgs> ConnectionDestroyed;

        public event EventHandler<StreamEventArgs> StreamReceived;

        public event EventHandler<StreamEventArgs> StreamDropped;

        public event EventHandler<SignalEventArgs> SignalReceived;

        public async void Connect(string token)
        {
            if (StandIn.Phone.VideoServiceUrl == null)
            {
                Error?.Invoke(this, EventArgs.Empty);
                return;
            }
            url = StandIn.Phone.VideoServiceUrl + sessionId;
            JObject own;
            try
            {
                var response = await Http.PostAsync(url + "/connect", new StringContent(token ?? ""));
                if (!response.IsSuccessStatusCode)
                {
                    Error?.Invoke(this, EventArgs.Empty);
                    return;
                }
                own = JObject.Parse(await response.Content.ReadAsStringAsync());
            }
            catch (HttpRequestException)
            {
                Error?.Invoke(this, EventArgs.Empty);
                return;
            }
            Connection = new Connection((string)own["ConnectionID"], (string)own["Data"]);
            if (ended)
            {
                // Disconnected while connecting: the service is told it left at once.
                var _ = Send(new { Connected = false });
                return;
            }
            connected = true;
            Connected?.Invoke(this, EventArgs.Empty);
            while (connected)
            {
                try
                {
                    Update(JObject.Parse(await Http.GetStringAsync(url)));
                }
                catch (HttpRequestException)
                {
                    // The service is gone: the session has ended.
                    if (connected)
                    {
                        connected = false;
                        Disconnected?.Invoke(this, EventArgs.Empty);
                    }
                    return;
                }
                await Task.Delay(1000);
            }
        }

        public void Disconnect()
        {
            ended = true;
            if (!connected)
            {
                return;
            }
            connected = false;
            var _ = Send(new { Connected = false });
            // Disconnected is raised at once, before the service has been told, whereas the SDK
            // raises it only once the connection has closed.
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        public void Publish(Publisher publisher)
        {
            this.publisher = publisher;
            publisher.Session = this;
            SendPublisherState();
        }

        public void Subscribe(Subscriber subscriber)
        {
            subscribers.Add(subscriber);
            // Connected is raised before Subscribe returns, whereas the SDK raises it later, once
            // the stream starts to arrive.
            subscriber.OnConnected();
        }

        public void Unsubscribe(Subscriber subscriber)
        {
            subscribers.Remove(subscriber);
        }

        public void SendSignal(string type, string data)
        {
            if (connected)
            {
                var _ = Post(url + "/" + Connection.ConnectionId + "/signal", new { Type = type, Data = data });
            }
        }

        internal void SendPublisherState()
        {
            if (connected && publisher != null)
            {
                var _ = Send(new { Connected = true, Publishing = true, HasAudio = publisher.PublishAudio, HasVideo = publisher.PublishVideo, publisher.Camera });
            }
        }

        private Task Send(object state)
        {
            return Post(url + "/" + Connection.ConnectionId, state);
        }

        private static async Task Post(string to, object body)
        {
            try
            {
                await Http.PostAsync(to, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
            }
            catch (HttpRequestException)
            {
                // Lost with the connection; the next poll ends the session.
            }
        }

        /// <summary>Compares what the service says with what was reported, and reports the changes.</summary>
        private void Update(JObject meeting)
        {
            if (!connected)
            {
                return;
            }
            var others = meeting["Participants"].Where(m => (string)m["ConnectionID"] != Connection.ConnectionId).ToList();
            foreach (var participant in others)
            {
                string id = (string)participant["ConnectionID"];
                bool present = (bool)participant["Connected"], publishing = present && (bool)participant["Publishing"];
                if (present && !connections.ContainsKey(id))
                {
                    connections[id] = new Connection(id, (string)participant["Data"]);
                    ConnectionCreated?.Invoke(this, new ConnectionEventArgs(connections[id]));
                }
                if (publishing && !streams.ContainsKey(id))
                {
                    streams[id] = new Stream(connections[id]);
                    Set(streams[id], participant);
                    StreamReceived?.Invoke(this, new StreamEventArgs(streams[id]));
                }
                else if (publishing)
                {
                    Set(streams[id], participant);
                }
                if (!publishing && streams.TryGetValue(id, out var stream))
                {
                    streams.Remove(id);
                    StreamDropped?.Invoke(this, new StreamEventArgs(stream));
                }
                if (!present && connections.TryGetValue(id, out var connection))
                {
                    connections.Remove(id);
                    ConnectionDestroyed?.Invoke(this, new ConnectionEventArgs(connection));
                }
            }
            foreach (var subscriber in subscribers.ToList())
            {
                // The level is a fixed 0.6 while the participant speaks with audio on and 0
                // otherwise, sent once per poll, unlike the SDK, which reports the measured level.
                subscriber.OnAudioLevel(subscriber.Stream.HasAudio && subscriber.Stream.Speaking ? 0.6f : 0f);
            }
            // Signals sent before this phone connected are not delivered.
            var signals = meeting["Signals"].Where(m => (int)m["Seq"] > lastSignal).ToList();
            if (lastSignal >= 0)
            {
                foreach (var signal in signals)
                {
                    connections.TryGetValue((string)signal["From"], out var from);
                    SignalReceived?.Invoke(this, new SignalEventArgs((string)signal["Type"], (string)signal["Data"], from ?? ((string)signal["From"] == Connection.ConnectionId ? Connection : null)));
                }
            }
            lastSignal = signals.Select(m => (int)m["Seq"]).DefaultIfEmpty(Math.Max(lastSignal, 0)).Max();
        }

        private static void Set(Stream stream, JToken participant)
        {
            stream.HasAudio = (bool)participant["HasAudio"];
            stream.HasVideo = (bool)participant["HasVideo"];
            stream.Speaking = (bool)participant["Speaking"];
        }
    }

    /// <summary>One participant's presence in the session; Data is what its token carries.</summary>
    public class Connection
    {
        public Connection(string connectionId, string data)
        {
            ConnectionId = connectionId;
            Data = data;
        }

        public string ConnectionId { get; }

        public string Data { get; }
    }

    /// <summary>What a participant publishes.</summary>
    public class Stream
    {
        public Stream(Connection connection)
        {
            Connection = connection;
        }

        public Connection Connection { get; }

        public bool HasAudio { get; internal set; }

        public bool HasVideo { get; internal set; }

        internal bool Speaking { get; set; }
    }

    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs(Connection connection)
        {
            Connection = connection;
        }

        public Connection Connection { get; }
    }

    public class StreamEventArgs : EventArgs
    {
        public StreamEventArgs(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }

    public class SignalEventArgs : EventArgs
    {
        public SignalEventArgs(string type, string data, Connection connection)
        {
            Type = type;
            Data = data;
            Connection = connection;
        }

        public string Type { get; }

        public string Data { get; }

        /// <summary>The sender's connection.</summary>
        public Connection Connection { get; }
    }
}
