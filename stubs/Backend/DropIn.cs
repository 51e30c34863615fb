// Stand-in for the backend's drop-in video queues: a queue per unit whose head is taken every
// MinutesPerPerson minutes (or at once by AdvanceDropInQueue); a resident taken from the queue
// has the meeting started, in the issue's video session. Statuses: InQueue, MeetingStarted,
// CancelledByResident.
using _WELVOTRO.MobileCommon;

namespace Backend
{
    public class DropInQueue
    {
        public int UnitID, MinutesPerPerson, Waiting;
        public bool IsOpen;
        public string ResourceName;
        public DateTime LastMove = DateTime.Now;
        List<string> queue;
        /// <summary>Issue item IDs in queue order; null is someone else.</summary>
        public List<string> Queue => queue ??= Enumerable.Repeat<string>(null, Waiting).ToList();
    }

    public partial class State
    {
        DropInQueue QueueOf(int? unitID) => Data.DropInQueues.FirstOrDefault(m => m.UnitID == unitID);

        void Move(DropInQueue q)
        {
            while (q.Queue.Count > 0 && DateTime.Now - q.LastMove >= TimeSpan.FromMinutes(q.MinutesPerPerson))
            {
                q.LastMove = q.LastMove.AddMinutes(q.MinutesPerPerson);
                TakeFirst(q);
            }
            if (q.Queue.Count == 0)
                q.LastMove = DateTime.Now;
        }

        void TakeFirst(DropInQueue q)
        {
            var id = q.Queue[0];
            q.Queue.RemoveAt(0);
            if (id == null)
                return;
            var item = Item<IssueItemDropIn>(null, int.Parse(id)).Item;
            item.DropInStatus = "MeetingStarted";
            item.DropInStatusIsMeetingStarted = true;
            item.MeetingStartedDateTime = DateTime.Now;
            item.MeetingResourceName = q.ResourceName;
        }

        /// <summary>For tests: the first in the unit's queue is taken now.</summary>
        public void AdvanceDropInQueue(int unitID)
        {
            lock (this)
            {
                var q = QueueOf(unitID);
                Move(q);
                if (q.Queue.Count > 0)
                    TakeFirst(q);
                q.LastMove = DateTime.Now;
            }
        }

        void UpdateDropIn(IssueItemDropIn item)
        {
            var q = QueueOf(item.UnitID);
            Move(q);
            int position = q.Queue.IndexOf(item.IssueItemID) + 1;
            item.PositionInQueue = position > 0 ? position : null;
            item.TimeLeftInQueueMinutes = position > 0 ? position * q.MinutesPerPerson - (int)(DateTime.Now - q.LastMove).TotalMinutes : 0;
        }

        [Api]
        public GetDropInQueueInfoResponse GetDropInQueueInfo(Call c, GetDropInQueueInfoRequest r)
        {
            var queues = Data.DropInQueues.Where(m => r.UnitID == null || m.UnitID == r.UnitID).ToList();
            queues.ForEach(Move);
            return new GetDropInQueueInfoResponse
            {
                DropInQueueInfoList = queues.Select(m => new DropInQueueInfo { UnitID = m.UnitID, IsOpen = m.IsOpen, QueueLength = m.Queue.Count, ExpectedWaitingTimeInMinutes = m.Queue.Count * m.MinutesPerPerson }).ToList(),
            };
        }

        [Api]
        public IssueItemDropInResponse SaveIssueItemDropIn(Call c, SaveIssueItemDropInRequest r)
        {
            CheckText(r.IssueHeader);
            var q = QueueOf(r.UnitID) ?? throw Error("Enheten har ingen drop-in-kö.");
            if (!q.IsOpen)
                throw Error("Drop-in-kön är stängd just nu.");
            if (IssuesOf(c.Subject).SelectMany(m => m.IssueItemDropInList).Any(m => m.DropInStatus == "InQueue"))
                throw Error("Du står redan i en drop-in-kö.", "ResidentAlreadyInDropInQueue");
            var issue = IssueFor(c, r.IssueID, r.OfferID, r.GivenOfferID, r.IssueHeader);
            var item = new IssueItemDropIn { IssueItemID = NewID().ToString(), UnitID = r.UnitID, SavedTimestamp = DateTime.Now, CreatedTimestamp = DateTime.Now, DropInStatus = "InQueue" };
            Move(q);
            q.Queue.Add(item.IssueItemID);
            issue.IssueItemDropInList.Add(item);
            // The meeting's session is the issue's from the start; the app takes it from the issue it reloads.
            if (issue.OpenTokenSessionID == null)
                NewVideoSession(issue, q.ResourceName);
            Attach(issue, r.BehaviourNodeID, m => m.PathwayProductList.Any(p => p.ProductID == r.ProductID), item.IssueItemID, 2, "Drop-in");
            UpdateDropIn(item);
            return new IssueItemDropInResponse { IssueID = issue.IssueID, IssueItemID = int.Parse(item.IssueItemID), PositionInQueue = item.PositionInQueue, TimeLeftInQueueMinutes = item.TimeLeftInQueueMinutes };
        }

        [Api]
        public GetIssueItemDropInQueueInfoResponse GetIssueItemDropInQueueInfo(Call c, GetIssueItemDropInQueueInfoRequest r)
        {
            var item = Item<IssueItemDropIn>(c, r.IssueItemID).Item;
            UpdateDropIn(item);
            return new GetIssueItemDropInQueueInfoResponse { DropInStatus = item.DropInStatus, PositionInQueue = item.PositionInQueue, TimeLeftInQueueMinutes = item.TimeLeftInQueueMinutes, MeetingResourceName = item.MeetingResourceName, MeetingStartedDateTime = item.MeetingStartedDateTime };
        }

        [Api]
        public CancelIssueItemDropInResponse CancelIssueItemDropIn(Call c, CancelIssueItemDropInRequest r)
        {
            var (issue, item) = Item<IssueItemDropIn>(c, r.IssueItemID);
            UpdateDropIn(item);
            if (item.DropInStatus != "InQueue")
                throw Error("En vårdperson har redan börjat arbeta med ärendet.");
            QueueOf(item.UnitID).Queue.Remove(item.IssueItemID);
            item.DropInStatus = "CancelledByResident";
            item.DropInStatusIsCancelledByResident = true;
            item.PositionInQueue = null;
            Detach(issue, item.IssueItemID);
            return new CancelIssueItemDropInResponse();
        }
    }
}
