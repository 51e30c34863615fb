// Stand-in for the video meeting data and the video service: a session per issue's meeting, a
// token per participant, the data file's api key. Under /video/{sessionID} the video SDK stand-in
// (stubs/OpenTok) connects with a token, tells what it publishes and sends signals, and reads who is
// in the meeting, what they publish and the signals sent.
using Newtonsoft.Json;
using _WELVOTRO.MobileCommon;

namespace Backend
{
    public class VideoSession
    {
        public string SessionID;
        public int IssueID;
        public List<Participant> Participants = new();
        public List<VideoSignal> Signals = new();
    }

    /// <summary>
    /// One who may join: Data is the connection data the token carries (the app's
    /// OpenTokenConnectionData). The staff member is in the meeting with camera and microphone on.
    /// </summary>
    public class Participant
    {
        public string Name, PersonalNumber, Token, ConnectionID, Data, Camera = "front";
        public bool IsStaff, Connected, Publishing, HasAudio, HasVideo, Speaking;
    }

    public class VideoSignal
    {
        public int Seq;
        public string From, Type, Data;
    }

    public partial class State
    {
        public readonly Dictionary<string, VideoSession> VideoSessions = new();

        static string NewToken() => "T1==" + Convert.ToBase64String(Guid.NewGuid().ToByteArray());

        static Participant NewParticipant(string name, string firstName, string lastName, bool isStaff) => new Participant
        {
            Name = name, IsStaff = isStaff, Token = NewToken(), ConnectionID = Guid.NewGuid().ToString(),
            Data = JsonConvert.SerializeObject(new { FirstName = firstName, LastName = lastName, IsModerator = isStaff, ModeratorTitle = isStaff ? "Vårdpersonal" : null }),
            Connected = isStaff, Publishing = isStaff, HasAudio = isStaff, HasVideo = isStaff,
        };

        /// <summary>The meeting's session, with the unit's staff member already in it.</summary>
        string NewVideoSession(Issue issue, string staffName)
        {
            var session = new VideoSession { SessionID = "1_" + Guid.NewGuid().ToString("N"), IssueID = issue.IssueID };
            session.Participants.Add(NewParticipant(staffName, staffName, "", true));
            VideoSessions[session.SessionID] = session;
            return issue.OpenTokenSessionID = session.SessionID;
        }

        /// <summary>For tests: one more staff member joins the issue's meeting, publishing.</summary>
        public Participant AddVideoStaff(int issueID, string name)
        {
            lock (this)
            {
                var participant = NewParticipant(name, name, "", true);
                VideoSessions.Values.First(m => m.IssueID == issueID).Participants.Add(participant);
                return participant;
            }
        }

        [Api]
        public GetOpenTokenSessionIDResponse GetOpenTokenSessionID(Call c, GetOpenTokenSessionIDRequest r)
        {
            var issue = IssueOf(c, r.IssueID);
            return new GetOpenTokenSessionIDResponse { OpenTokenSessionID = issue.OpenTokenSessionID ?? NewVideoSession(issue, "Vårdpersonal") };
        }

        [Api("GetOpenTokenLoginCriteria2")]
        public GetOpenTokenLoginCriteriaResponse GetOpenTokenLoginCriteria(Call c, GetOpenTokenLoginCriteriaRequest r)
        {
            if (!VideoSessions.TryGetValue(r.OpenTokSessionID ?? "", out var session) || owners[session.IssueID] != c.Subject)
                throw Error("Videomötet finns inte.");
            var participant = session.Participants.FirstOrDefault(m => m.PersonalNumber == c.Login);
            if (participant == null)
            {
                var profile = Resident(c.Login).Profile;
                session.Participants.Add(participant = NewParticipant(profile.FirstName + " " + profile.LastName, profile.FirstName, profile.LastName, false));
                participant.PersonalNumber = c.Login;
            }
            return new GetOpenTokenLoginCriteriaResponse { OpenTokenLoginCriteria = new OpenTokenLoginCriteria { ApiKey = Data.VideoApiKey, Token = participant.Token } };
        }

        public void MapVideo(WebApplication app)
        {
            IResult Session(string sessionID, Func<VideoSession, IResult> then)
            {
                lock (this)
                    return VideoSessions.TryGetValue(sessionID, out var session) ? then(session) : Results.NotFound();
            }
            IResult Connection(string sessionID, string connectionID, Func<VideoSession, Participant, IResult> then) =>
                Session(sessionID, s => s.Participants.FirstOrDefault(m => m.ConnectionID == connectionID) is Participant p ? then(s, p) : Results.NotFound());

            // Who is in the meeting, what each publishes, and the signals sent (tokens stay here).
            app.MapGet("/video/{sessionID}", (string sessionID) => Session(sessionID, s => Server.Json(new
            {
                Participants = s.Participants.Select(m => new { m.ConnectionID, m.Data, m.Connected, m.Publishing, m.HasAudio, m.HasVideo, m.Speaking }),
                s.Signals,
            })));
            // The token names the participant; it connects and is given its connection.
            app.MapPost("/video/{sessionID}/connect", async (string sessionID, HttpRequest request) =>
            {
                var token = await new StreamReader(request.Body).ReadToEndAsync();
                return Session(sessionID, s =>
                {
                    var p = s.Participants.FirstOrDefault(m => m.Token == token);
                    if (p == null)
                        return Results.StatusCode(403);
                    p.Connected = true;
                    return Server.Json(new { p.ConnectionID, p.Data });
                });
            });
            // What the connection publishes now; Connected false leaves the meeting.
            app.MapPost("/video/{sessionID}/{connectionID}", async (string sessionID, string connectionID, HttpRequest request) =>
            {
                var state = JsonConvert.DeserializeObject<Participant>(await new StreamReader(request.Body).ReadToEndAsync());
                return Connection(sessionID, connectionID, (s, p) =>
                {
                    (p.Connected, p.Publishing, p.HasAudio, p.HasVideo, p.Camera) = (state.Connected, state.Publishing, state.HasAudio, state.HasVideo, state.Camera);
                    return Results.Ok();
                });
            });
            app.MapPost("/video/{sessionID}/{connectionID}/signal", async (string sessionID, string connectionID, HttpRequest request) =>
            {
                var signal = JsonConvert.DeserializeObject<VideoSignal>(await new StreamReader(request.Body).ReadToEndAsync());
                return Connection(sessionID, connectionID, (s, p) =>
                {
                    s.Signals.Add(new VideoSignal { Seq = s.Signals.Count + 1, From = p.ConnectionID, Type = signal.Type, Data = signal.Data });
                    return Results.Ok();
                });
            });
        }
    }
}
