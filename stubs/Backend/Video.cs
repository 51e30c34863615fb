// Stand-in for the video meeting data: a session per issue's meeting, a token per participant,
// the data file's api key; GET /video/{sessionID} tells a video SDK stand-in who is in the meeting.
using _WELVOTRO.MobileCommon;

namespace Backend
{
    public class VideoSession
    {
        public string SessionID;
        public int IssueID;
        public List<Participant> Participants = new();
    }

    public class Participant
    {
        public string Name, PersonalNumber, Token;
        public bool IsStaff;
    }

    public partial class State
    {
        public readonly Dictionary<string, VideoSession> VideoSessions = new();

        static string NewToken() => "T1==" + Convert.ToBase64String(Guid.NewGuid().ToByteArray());

        /// <summary>The meeting's session, with the unit's staff member already in it.</summary>
        string NewVideoSession(Issue issue, string staffName)
        {
            var session = new VideoSession { SessionID = "1_" + Guid.NewGuid().ToString("N"), IssueID = issue.IssueID };
            session.Participants.Add(new Participant { Name = staffName, IsStaff = true, Token = NewToken() });
            VideoSessions[session.SessionID] = session;
            return issue.OpenTokenSessionID = session.SessionID;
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
                session.Participants.Add(participant = new Participant { Name = profile.FirstName + " " + profile.LastName, PersonalNumber = c.Login, Token = NewToken() });
            }
            return new GetOpenTokenLoginCriteriaResponse { OpenTokenLoginCriteria = new OpenTokenLoginCriteria { ApiKey = Data.VideoApiKey, Token = participant.Token } };
        }

        public void MapVideo(WebApplication app)
        {
            app.MapGet("/video/{sessionID}", (string sessionID) =>
            {
                lock (this)
                    return VideoSessions.TryGetValue(sessionID, out var session) ? Server.Json(session) : Results.NotFound();
            });
        }
    }
}
