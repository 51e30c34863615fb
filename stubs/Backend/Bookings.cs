// Stand-in for the backend's bookings: time slots made from the data file's schedules, and
// booking, rescheduling and cancelling, which take and free them.
using _WELVOTRO.MobileCommon;

namespace Backend
{
    /// <summary>A unit's bookable times for one product: every Minutes from From to To, Days days ahead.</summary>
    public class Schedule
    {
        public int UnitID, ProductID, Minutes, Days, SourceAdapterID, Fee;
        public string ResourceID, ResourceName, TimeTypeID, TimeTypeName, From, To;
    }

    public class Slot
    {
        public TimeSlot TimeSlot;
        public int Fee;
        public string BookedBy;  // the booking's issue item ID
    }

    public partial class State
    {
        public readonly List<Slot> Slots = new();
        /// <summary>The reason the resident gave for a cancelled booking, by its issue item ID.</summary>
        public readonly Dictionary<string, string> CancelReasons = new();
        readonly Dictionary<string, int> fees = new();

        void SeedSlots()
        {
            foreach (var schedule in Data.Schedules)
                for (int day = 0; day < schedule.Days; day++)
                    for (var time = DateTime.Today.AddDays(day) + TimeSpan.Parse(schedule.From); time < DateTime.Today.AddDays(day) + TimeSpan.Parse(schedule.To); time = time.AddMinutes(schedule.Minutes))
                        SlotAt(schedule, time);
        }

        Slot SlotAt(Schedule s, DateTime start)
        {
            var id = $"{s.UnitID}-{s.ProductID}-{s.ResourceID}-{start:yyyyMMddHHmm}";
            var slot = Slots.FirstOrDefault(m => m.TimeSlot.SourceID == id);
            if (slot == null)
                Slots.Add(slot = new Slot
                {
                    Fee = s.Fee,
                    TimeSlot = new TimeSlot
                    {
                        SourceID = id, UnitID = s.UnitID, ProductID = s.ProductID, SourceResourceID = s.ResourceID, SourceResourceName = s.ResourceName,
                        StartTime = start, EndTime = start.AddMinutes(s.Minutes), SourceTimeTypeID = s.TimeTypeID, SourceTimeTypeName = s.TimeTypeName, SourceAdapterID = s.SourceAdapterID,
                    }
                });
            return slot;
        }

        /// <summary>A booking the data file gives; its Name, when given, is the resource's.</summary>
        string SeedBooking(Issue issue, SeedItem item)
        {
            var schedule = Data.Schedules.First(m => m.UnitID == item.UnitID && m.ProductID == item.ProductID && (item.Name == null || m.ResourceName == item.Name));
            var start = item.Time != null ? DateTime.Today.AddDays(item.InDays) + TimeSpan.Parse(item.Time) : DateTime.Today.AddMinutes((int)(DateTime.Now - DateTime.Today).TotalMinutes + item.InMinutes);
            return Book(issue, SlotAt(schedule, start), item.Unread, null).IssueItemID;
        }

        IssueItemBooking Book(Issue issue, Slot slot, bool unread, int? behaviourNodeID)
        {
            var time = slot.TimeSlot;
            bool isVirtual = Data.Settings.ProductBookingList.Any(m => m.ProductID == time.ProductID && m.IsVirtual);
            var item = new IssueItemBooking
            {
                IssueItemID = NewID().ToString(),
                IsActiveBooking = true,
                BookingStatus = (int)eIssueBookingStatus.BookedByPatient,
                IsUnread = unread,
                MeetingCode = isVirtual ? Random.Shared.Next(100000, 1000000).ToString() : null,
                Booking = new Booking { BookingID = NewID(), UnitID = time.UnitID, StartTime = time.StartTime, EndTime = time.EndTime, IsVirtual = isVirtual, SourceTimeTypeName = time.SourceTimeTypeName, SourceAdapterID = time.SourceAdapterID },
            };
            slot.BookedBy = item.IssueItemID;
            fees[item.IssueItemID] = slot.Fee;
            issue.IssueItemBookingList.Add(item);
            if (isVirtual && issue.OpenTokenSessionID == null)
                NewVideoSession(issue, time.SourceResourceName);
            Attach(issue, behaviourNodeID, m => m.PathwayProductList.Any(p => p.ProductID == time.ProductID), item.IssueItemID, 2, time.SourceTimeTypeName);
            return item;
        }

        IEnumerable<Slot> FreeSlots(int unitID, int productID) => Slots
            .Where(m => m.BookedBy == null && m.TimeSlot.UnitID == unitID && m.TimeSlot.ProductID == productID && m.TimeSlot.StartTime > DateTime.Now)
            .OrderBy(m => m.TimeSlot.StartTime);

        /// <summary>A week of free times from the date, or the first few when take is given.</summary>
        TimeSlotUnitSegmentResponse Segment(int unitID, int productID, int fromDate, int? take)
        {
            var free = FreeSlots(unitID, productID).ToList();
            var from = fromDate.IntToDate() ?? DateTime.Today;
            var to = take == null ? from.AddDays(6) : from;
            var times = free.Where(m => m.TimeSlot.StartTime.Date >= from);
            return new TimeSlotUnitSegmentResponse
            {
                UnitID = unitID,
                FromDate = JSONHelper.DateToInt(from),
                ToDate = JSONHelper.DateToInt(to),
                AvailableDates = free.Select(m => JSONHelper.DateToInt(m.TimeSlot.StartTime)).Distinct().ToList(),
                TimeSlotList = (take == null ? times.Where(m => m.TimeSlot.StartTime.Date <= to) : times.Take(take.Value)).Select(m => m.TimeSlot).ToList(),
            };
        }

        (Issue Issue, IssueItemBooking Item) BookingOf(Call c, int? bookingID)
        {
            foreach (var issue in IssuesOf(c.Subject))
                foreach (var item in issue.IssueItemBookingList.Where(m => m.Booking.BookingID == bookingID))
                    return (issue, item);
            throw Error("Bokningen finns inte.");
        }

        static Refusal Taken() => Error("Tiden hann tyvärr bokas av någon annan. Välj en annan tid.");

        /// <summary>Without filters, every unit that has the product.</summary>
        [Api]
        public GetUnitTimeSlotsResponse GetUnitTimeSlots(Call c, GetUnitTimeSlotsRequest r)
        {
            var filters = r.UnitTimeSlotFilterList ?? Data.Settings.UnitList.Where(m => m.ProductIDList.Contains(r.ProductID))
                .Select(m => new UnitTimeSlotFilter { UnitID = m.UnitID, FromDate = JSONHelper.DateToInt(DateTime.Today) }).ToList();
            return new GetUnitTimeSlotsResponse { TimeSlotUnitSegmentResponseList = filters.Select(m => Segment(m.UnitID, r.ProductID, m.FromDate, r.TakeFirstCount)).ToList() };
        }

        [Api]
        public GetRescheduleTimeSlotsResponse GetRescheduleTimeSlots(Call c, GetRescheduleTimeSlotsRequest r)
        {
            var item = BookingOf(c, r.BookingID).Item;
            var slot = Slots.First(m => m.BookedBy == item.IssueItemID);
            return new GetRescheduleTimeSlotsResponse { TimeSlotUnitSegmentResponse = Segment(slot.TimeSlot.UnitID, slot.TimeSlot.ProductID, r.FromDate, null) };
        }

        [Api]
        public MakeBookingResponse MakeBooking(Call c, MakeBookingRequest r)
        {
            CheckText(r.Header);
            CheckText(r.PatientReason);
            if (r.SaveGUID != null && saved.TryGetValue(r.SaveGUID.Value, out var done))
                return new MakeBookingResponse { IssueID = done.IssueID };
            var slot = Slots.FirstOrDefault(m => m.TimeSlot.SourceID == r.SourceID && m.TimeSlot.UnitID == r.UnitID) ?? throw Error("Tiden finns inte.");
            if (slot.BookedBy != null || slot.TimeSlot.StartTime <= DateTime.Now)
                throw Taken();
            var issue = IssueFor(c, r.IssueID, r.OfferID, r.GivenOfferID, r.Header);
            var item = Book(issue, slot, false, r.BehaviourNodeID);
            if (r.SaveGUID != null)
                saved[r.SaveGUID.Value] = (issue.IssueID, item.IssueItemID);
            return new MakeBookingResponse { IssueID = issue.IssueID };
        }

        /// <summary>The request names no slot ID, so the slot is found by unit, time and resource; its fee and visit type follow.</summary>
        [Api]
        public RescheduleBookingResponse RescheduleBooking(Call c, RescheduleBookingRequest r)
        {
            var item = BookingOf(c, r.BookingID).Item;
            if (item.IsCancelled)
                throw Error("Bokningen är avbokad.");
            var old = Slots.First(m => m.BookedBy == item.IssueItemID);
            var slot = Slots.FirstOrDefault(m => m.TimeSlot.UnitID == r.UnitID && m.TimeSlot.StartTime == r.StartTime && m.TimeSlot.SourceResourceID == r.SourceResourceID && m.TimeSlot.ProductID == old.TimeSlot.ProductID)
                ?? throw Error("Tiden finns inte.");
            if (slot.BookedBy != null || slot.TimeSlot.StartTime <= DateTime.Now)
                throw Taken();
            old.BookedBy = null;
            slot.BookedBy = item.IssueItemID;
            item.Booking.UnitID = slot.TimeSlot.UnitID;
            item.Booking.StartTime = slot.TimeSlot.StartTime;
            item.Booking.EndTime = slot.TimeSlot.EndTime;
            item.Booking.SourceTimeTypeName = slot.TimeSlot.SourceTimeTypeName;
            fees[item.IssueItemID] = slot.Fee;
            return new RescheduleBookingResponse();
        }

        /// <summary>A cancelled booking frees its slot and step.</summary>
        [Api]
        public CancelBookingResponse CancelBooking(Call c, CancelBookingRequest r)
        {
            CheckText(r.CancelReason);
            var (issue, item) = BookingOf(c, r.BookingID);
            if (item.IsCancelled)
                throw Error("Bokningen är redan avbokad.");
            if (item.Booking.StartTime <= DateTime.Now)
                throw Error("Bokningen har redan passerat och kan inte avbokas.");
            Slots.First(m => m.BookedBy == item.IssueItemID).BookedBy = null;
            item.IsCancelled = true;
            item.IsActiveBooking = false;
            item.BookingStatus = (int)eIssueBookingStatus.CancelledByResident;
            CancelReasons[item.IssueItemID] = r.CancelReason;
            Detach(issue, item.IssueItemID);
            return new CancelBookingResponse();
        }

        [Api]
        public SetBookingReadResponse SetBookingRead(Call c, SetBookingReadRequest r)
        {
            foreach (var id in r.IssueItemIDList)
                Item<IssueItemBooking>(c, id).Item.IsUnread = false;
            return new SetBookingReadResponse();
        }
    }
}
