// Stand-in for the backend's stored state: seeded from data.json, kept in memory, worked on by
// the endpoints (each area adds its part of State). Tests reach it through Server.GetState(app).
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.Contract;
using _WELVOTRO.MobileCommon.EP;
using _WELVOTRO.MobileCommon.Forms;

namespace Backend
{
    /// <summary>The data file; its members are named as the properties are, not by [DataMember].</summary>
    public class Data
    {
        public int VideoApiKey;
        public GetSettingsResponse Settings;
        public List<OfferGroup> OfferGroups;
        public List<Offer> Offers;
        public List<Form> Forms;
        public List<ProductContract> Contracts;
        public List<EPUnitOffer> EPUnitOffers;
        public List<LabProduct> LabProducts;
        public List<OfferGuideItem> OfferGuide;
        public List<Schedule> Schedules;
        public List<DropInQueue> DropInQueues;
        public List<Resident> Residents;
    }

    public class Resident
    {
        public GetResidentProfileResponse Profile;
        public List<GivenOffer> GivenOffers = new();
        public List<Message> Messages = new();
        public List<SeedIssue> Issues = new();
        public Dictionary<string, string> PushTokens = new();
    }

    /// <summary>An issue the data file gives a resident, with items made as the endpoints make them.</summary>
    public class SeedIssue
    {
        public int? OfferID;
        public string Header;
        public List<SeedItem> Items = new();
    }

    public class SeedItem
    {
        public string Kind;  // Booking, InvitationLetter, Conversation, LabOrder, Pregnancy
        public int UnitID, ProductID, InDays, InMinutes, UnitOfferID;
        public int? AssignedUnitID, InsightResultTypeID;
        public string Time, Name, Text, Attachment;
        public Report Report;
        public bool Unread;
        public List<string> StaffMessages = new();
    }

    public partial class State
    {
        public Data Data;
        public readonly Dictionary<string, Resident> Residents = new();
        public readonly List<Issue> Issues = new();
        readonly Dictionary<int, string> owners = new();
        readonly Dictionary<Guid, (int IssueID, string IssueItemID)> saved = new();
        int lastID = 100;

        public int NewID() => ++lastID;

        public static Refusal Error(string text, string code = "LogicalError") => new Refusal(text, code);

        class PlainNames : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.PropertyName = member.Name;
                return property;
            }
        }

        public static State Load(string file)
        {
            var state = new State { Data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(file), new JsonSerializerSettings { ContractResolver = new PlainNames() }) };
            state.Data.Offers.ForEach(m => Refresh(m.Pathway, true));
            state.SeedSlots();
            foreach (var resident in state.Data.Residents)
                state.Residents[resident.Profile.PersonalNumber] = resident;
            foreach (var resident in state.Data.Residents)
                resident.Issues.ForEach(m => state.Seed(resident.Profile.PersonalNumber, m));
            return state;
        }

        void Seed(string pnr, SeedIssue seed)
        {
            var call = new Call { Login = pnr, Subject = pnr };
            var issue = IssueFor(call, null, seed.OfferID, null, seed.Header);
            foreach (var item in seed.Items)
            {
                string id = item.Kind == "Booking" ? SeedBooking(issue, item)
                    : item.Kind == "LabOrder" ? Order(issue, Data.EPUnitOffers.First(m => m.UnitOfferID == item.UnitOfferID), item.UnitID, item.Name, null, item.ProductID).IssueItemID.ToString()
                    : NewID().ToString();
                if (item.Report != null)
                    SetLabResult(int.Parse(id), item.Report, item.InsightResultTypeID);
                if (item.Kind == "InvitationLetter")
                    issue.IssueItemInvitationLetterList.Add(new IssueItemInvitationLetter { IssueItemID = id, IssueID = issue.IssueID, UnitID = item.UnitID, LetterName = item.Name, LetterText = item.Text });
                else if (item.Kind == "Conversation")
                    issue.IssueItemConversation2List.Add(new IssueItemConversation2 { IssueItemID = id, UnitID = item.UnitID });
                else if (item.Kind == "Pregnancy")
                    issue.IssueItemPregnancyList.Add(new IssueItemPregnancy { IssueItemID = id, UnitID = item.UnitID, AssignedPartusUnitID = item.AssignedUnitID, UnitChoiceSavedTimestamp = DateTime.Now.AddDays(-item.InDays) });
                if (item.Kind is "InvitationLetter" or "Conversation" or "Pregnancy")
                    Attach(issue, null, m => false, id, 2, item.Name);
                foreach (var text in item.StaffMessages)
                    AddStaffChatMessage(int.Parse(id), text, item.Attachment);
            }
        }

        public Resident Resident(string pnr)
        {
            if (!Residents.TryGetValue(pnr, out var resident))
                Residents[pnr] = resident = new Resident { Profile = new GetResidentProfileResponse { ResidentProfileID = NewID(), PersonalNumber = pnr, FirstName = "Test", LastName = "Testsson" } };
            resident.Profile.ResidentProfileRelationList ??= new();
            resident.Profile.ListedAtUnit ??= new ListedAtUnit();
            return resident;
        }

        /// <summary>The caller of a request, from its session headers; a ward is acted for as the relation
        /// gives, and an AgentType header, where sent, must match it.</summary>
        public Call Identify(HttpContext ctx, bool needsLogin)
        {
            string header(string name) => ctx.Request.Headers[name].ToString();
            var call = new Call { Http = ctx };
            LoginSessions.TryGetValue(header("ResidentLoginSessionID"), out call.Login);
            call.Subject = string.IsNullOrEmpty(header("ResidentPersonalNumber")) ? call.Login : header("ResidentPersonalNumber");
            if (!needsLogin)
                return call;
            if (call.Login == null)
                throw Error("Du är inte inloggad.", "NotLoggedIn");
            if (call.Subject != call.Login && !Resident(call.Login).Profile.ResidentProfileRelationList.Any(m => m.PersonalNumber == call.Subject && (header("AgentType") == "" || m.AgentType.ToString() == header("AgentType"))))
                throw Error("Du kan inte agera för den personen.");
            return call;
        }

        /// <summary>Text fields refuse '&lt;' and '&gt;', with the position the app reports.</summary>
        public static void CheckText(string text)
        {
            int index = text?.IndexOfAny(new[] { '<', '>' }) ?? -1;
            if (index >= 0)
                throw Error($"Texten innehåller ett otillåtet tecken. (Parameter 2 error: Text contains invalid character near position={index + 1})");
        }

        public static bool ValidPnr(string pnr)
        {
            if (pnr == null || pnr.Length != 12 || !pnr.All(char.IsDigit) || !DateTime.TryParseExact(pnr[..8], "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out _))
                return false;
            int sum = pnr.Substring(2, 9).Select((m, i) => (m - '0') * (i % 2 == 0 ? 2 : 1)).Sum(m => m / 10 + m % 10);
            return (10 - sum % 10) % 10 == pnr[11] - '0';
        }

        public static T Copy<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        IEnumerable<Issue> IssuesOf(string pnr) => Issues.Where(m => owners[m.IssueID] == pnr);

        Issue IssueOf(Call c, int issueID) => IssuesOf(c.Subject).FirstOrDefault(m => m.IssueID == issueID) ?? throw Error("Ärendet finns inte.");

        /// <summary>
        /// The issue a new item goes into: the given one, or a new one from the offer (OfferID is
        /// the offer's OfferCollectionID) or the given offer, which this use counts.
        /// </summary>
        Issue IssueFor(Call c, int? issueID, int? offerID, int? givenOfferID, string header)
        {
            if (issueID > 0)
            {
                var existing = IssueOf(c, issueID.Value);
                return existing.IsActive ? existing : throw Error("Ärendet är avslutat.");
            }
            if (givenOfferID > 0)
            {
                var given = Resident(c.Subject).GivenOffers.FirstOrDefault(m => m.GivenOfferID == givenOfferID);
                if (given == null || !given.CanBeUsedNow().okToContinue)
                    throw Error("Erbjudandet kan inte användas.", "GivenOfferNotPossible");
                given.UsedCount++;
                given.UsedLatest = DateTime.Now;
                offerID = given.OfferCollectionID;
            }
            var offer = Data.Offers.FirstOrDefault(m => m.OfferCollectionID == offerID);
            if (offerID > 0 && offer == null)
                throw Error("Erbjudandet finns inte.");
            var issue = new Issue
            {
                IssueID = NewID(),
                Header = header ?? offer?.OfferName ?? "Ärende",
                OfferID = offer?.OfferCollectionID,
                OfferCollectionID = offer?.OfferCollectionID,
                IsActive = true,
                Pathway = offer != null ? Copy(offer.Pathway) : new Pathway { PathwayStepList = new() },
                IssueItemBookingList = new(), IssueItemFormList = new(), IssueItemConversation2List = new(),
                IssueItemInvitationLetterList = new(), IssueItemEPList = new(), IssueItemContractList = new(),
                IssueItemPregnancyList = new(), IssueItemDropInList = new(), IssueItemInformationList = new(),
            };
            Issues.Add(issue);
            owners[issue.IssueID] = c.Subject;
            return issue;
        }

        static IEnumerable<object> AllItems(Issue issue) => new IEnumerable<object>[] {
            issue.IssueItemBookingList, issue.IssueItemFormList, issue.IssueItemConversation2List, issue.IssueItemInvitationLetterList,
            issue.IssueItemEPList, issue.IssueItemContractList, issue.IssueItemPregnancyList, issue.IssueItemDropInList, issue.IssueItemInformationList }.SelectMany(m => m);

        static string IdOf(object item) => item.GetType().GetProperty("IssueItemID").GetValue(item).ToString();

        /// <summary>An item of any issue, found by its ID; with a call, only among the subject's.</summary>
        (Issue Issue, T Item) Item<T>(Call c, int issueItemID)
        {
            foreach (var issue in c == null ? Issues : IssuesOf(c.Subject))
                foreach (var item in AllItems(issue).OfType<T>())
                    if (IdOf(item) == issueItemID.ToString())
                        return (issue, item);
            throw Error("Händelsen finns inte.");
        }

        /// <summary>
        /// Ties a new item to its pathway step: the step of the behaviour node, else the first
        /// step not started that fits; an item no step fits gets a step of its own.
        /// </summary>
        static void Attach(Issue issue, int? behaviourNodeID, Func<PathwayStep, bool> fits, string issueItemID, int stepStatus, string header)
        {
            var steps = issue.Pathway.PathwayStepList;
            var step = steps.FirstOrDefault(m => behaviourNodeID > 0 ? m.BehaviourNodeID == behaviourNodeID : m.StepStatus == StepStatusEnum.NotStarted && fits(m));
            if (step == null)
                steps.Add(step = new PathwayStep { Header = header, PathwayProductList = new() });
            step.IssueItemID = issueItemID;
            step.StepStatus = stepStatus;
        }

        /// <summary>Frees the step of a cancelled item, so it can be taken again.</summary>
        static void Detach(Issue issue, string issueItemID)
        {
            var step = issue.Pathway.PathwayStepList.FirstOrDefault(m => m.IssueItemID == issueItemID);
            if (step?.BehaviourNodeID == null)
                issue.Pathway.PathwayStepList.Remove(step);
            else
            {
                step.IssueItemID = null;
                step.StepStatus = StepStatusEnum.NotStarted;
            }
        }

        /// <summary>Started steps can be opened, and the first one not started while active.</summary>
        static void Refresh(Pathway pathway, bool active)
        {
            bool allStarted = active;
            foreach (var step in pathway.PathwayStepList)
            {
                step.CanBeOpened = step.StepStatus != StepStatusEnum.NotStarted || allStarted;
                allStarted &= step.StepStatus != StepStatusEnum.NotStarted;
            }
        }

        /// <summary>The issue as the app is given it, with what changes by time filled in.</summary>
        Issue View(Call c, Issue issue)
        {
            var now = DateTime.Now;
            foreach (var booking in issue.IssueItemBookingList.Where(m => !m.IsCancelled && m.Booking.EndTime < now))
                issue.Pathway.PathwayStepList.Where(m => m.IssueItemID == booking.IssueItemID).ToList().ForEach(m => m.StepStatus = 3);
            issue.IssueItemDropInList.ForEach(UpdateDropIn);
            foreach (var item in AllItems(issue))
                item.GetType().GetProperty("Chat")?.SetValue(item, ChatOf(issue, IdOf(item), -1));
            var upcoming = issue.IssueItemBookingList.Where(m => !m.IsCancelled && m.Booking.EndTime > now).Select(m => m.Booking.StartTime).ToList();
            issue.SmallestTimeDiffFromNowSeconds = upcoming.Count > 0 ? (int)upcoming.Min(m => Math.Abs((m - now).TotalSeconds)) : null;
            issue.IsHot = issue.IsActive && upcoming.Any(m => m < now.AddDays(1));
            issue.BookingsStoredAsRead = !issue.IssueItemBookingList.Any(m => m.IsUnread);
            issue.CanBeStopped = issue.IsActive;
            Refresh(issue.Pathway, issue.IsActive);
            return issue;
        }
    }
}
