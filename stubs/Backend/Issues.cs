// Stand-in for the backend's issues (cases): the issue list, one issue, finishing an issue,
// information read and invitation letters.
using _WELVOTRO.MobileCommon;

namespace Backend
{
    public partial class State
    {
        /// <summary>Posted the subject's personal number as a bare JSON string.</summary>
        [Api]
        public GetIssueListResponse GetIssueList3(Call c, string personalNumber)
        {
            if (!string.IsNullOrEmpty(personalNumber) && personalNumber != c.Subject)
                throw Error("Personnumret stämmer inte med inloggningen.");
            return new GetIssueListResponse { IssueList = IssuesOf(c.Subject).Select(m => Shown(c, m)).ToList() };
        }

        [Api]
        public GetIssueResponse GetIssue3(Call c, GetIssueRequest r) => new GetIssueResponse { Issue = Shown(c, IssueOf(c, r.IssueID)) };

        /// <summary>The issue as View gives it; one with a booking still to come can't be stopped until that is cancelled.</summary>
        Issue Shown(Call c, Issue issue)
        {
            View(c, issue);
            issue.CanBeStopped = issue.IsActive && !HasComingBooking(issue);
            return issue;
        }

        static bool HasComingBooking(Issue issue) => issue.IssueItemBookingList.Any(m => !m.IsCancelled && m.Booking.StartTime > DateTime.Now);

        [Api]
        public StopBehaviourTreeResponse StopBehaviourTree(Call c, StopBehaviourTreeRequest r)
        {
            var issue = IssueOf(c, r.IssueID);
            if (!issue.IsActive)
                throw Error("Ärendet är redan avslutat.");
            if (HasComingBooking(issue))
                throw Error("Ärendet har en kommande bokning. Avboka den först.");
            issue.IsActive = false;
            issue.StoppedByResidentDateTime = DateTime.Now;
            return new StopBehaviourTreeResponse();
        }

        [Api("SaveInformationAsRead")]
        public SaveInformationResponse SaveInformation(Call c, SaveInformationRequest r)
        {
            CheckText(r.IssueHeader);
            var issue = IssueFor(c, r.IssueID, r.OfferID, r.GivenOfferID, r.IssueHeader);
            var item = new IssueItemInformation { IssueItemID = NewID().ToString(), EventDate = DateTime.Now };
            issue.IssueItemInformationList.Add(item);
            Attach(issue, r.BehaviourNodeID, m => m.BehaviourNodeType == 5, item.IssueItemID, 3, "Information");
            return new SaveInformationResponse { IssueID = issue.IssueID, IssueItemID = int.Parse(item.IssueItemID) };
        }

        /// <summary>The letter as a PDF, under a temporary file name for GetTemporaryFile.</summary>
        [Api]
        public GetTemporaryInvitationLetterFileNameResponse GetTemporaryInvitationLetterFileName(Call c, GetTemporaryInvitationLetterFileNameRequest r)
        {
            var letter = Item<IssueItemInvitationLetter>(c, r.IssueItemInvitationLetterID).Item;
            var guid = Store(Pdf(new[] { letter.LetterName, "" }.Concat(letter.LetterText.Split('\n')).ToArray()), "application/pdf", letter.LetterName + ".pdf");
            return new GetTemporaryInvitationLetterFileNameResponse { TempFileName = TemporaryName(guid) };
        }

        [Api]
        public SetIssueItemInvitationLetterListReadResponse SetIssueItemInvitationLetterListRead(Call c, SetIssueItemInvitationLetterListReadRequest r)
        {
            foreach (var id in r.ItemInvitationInvitationLetterIDList)
                Item<IssueItemInvitationLetter>(c, id).Item.ReadByResidentTimeStamp ??= DateTime.Now;
            return new SetIssueItemInvitationLetterListReadResponse();
        }
    }
}
