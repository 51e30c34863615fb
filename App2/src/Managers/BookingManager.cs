/*
 * Fetches bookable time slots from the service, keeps them cached per unit with a record of which
 * dates have already been downloaded, and builds the make-booking and reschedule requests. A
 * caller asks GetTimeSlotsResponse for a unit and date; NeedsReload checks the cache, and if it
 * falls short, Load starts one background request and merges the result into TimeSlotsResponse on
 * the main thread while the caller awaits LoadTask. ReloadUnitCache marks the cache stale so the
 * next check fetches again. BookingInfo must be set before a non-reschedule load, and both
 * BookingInfo and PathwayStep before GetMakeBookingRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace App2.Managers
{
    public class BookingManager
    {

        /// <summary>
        /// Makes NeedsReload return true no matter what is cached. ReloadUnitCache sets it, and the
        /// start of each Load task clears it, so a reload asked for during a running request still
        /// triggers another fetch afterwards.
        /// </summary>
        private bool DoReload { get; set; }

        /// <summary>
        /// Null until the first Load finishes. The first response, and any later response that is
        /// not OK, replaces it whole; OK responses after that are merged into it segment by
        /// segment.
        /// </summary>
        private TimeSlotsResponse TimeSlotsResponse { get; set; }

        /// <summary>
        /// Task of the most recent Load. It is used to skip overlapping loads and is awaited by
        /// GetTimeSlotsResponse.
        /// </summary>
        private Task LoadTask { get; set; }

        public OfferMiniViewModel OfferMiniViewModel { get; set; }

        /// <summary>
        /// Bookingens UnitID
        /// </summary>
        public int? UnitID { get; set; }

        public BookingInfo BookingInfo { get; set; }

        public TimeSlot SelectedTimeSlot { get; set; }

        public IssueItemBooking BookingToReschedule { get; set; }

        public PathwayStep PathwayStep { get; set; }

        public bool HasFormAttachment { get; set; }

        /// <summary>
        /// Only the step directly before pathwayStep in pathway.PathwayStepList is examined. If
        /// pathwayStep is first, IndexOf gives 0 and the index becomes -1; if it is not in the
        /// list, IndexOf gives -1 and the index becomes -2; either way the result is (false, null).
        /// Otherwise it returns true with a reason built from that step's Header, but only when the
        /// issue has a form with the same IssueItemID whose UnitID is unset. A null issue gives
        /// (false, null). pathway and its step list must not be null.
        /// </summary>
        public static (bool hasFormAttachment, string patientReason) CalculateHasFormAttachmentAndGetPatientReason(Pathway pathway, PathwayStep pathwayStep, Issue issue)
        {
            bool hasFormAttachment = false;
            string patientReason = null;
            var indexPreviousStep = pathway.PathwayStepList.IndexOf(pathwayStep) - 1;
            if (indexPreviousStep > -1)
            {
                var previousPathwayStep = pathway.PathwayStepList.ElementAt(indexPreviousStep);
                if (!string.IsNullOrEmpty(previousPathwayStep.IssueItemID) && issue != null)
                {
                    // Only the first form with a matching IssueItemID counts. A second form with
                    // the same ID is ignored even if its UnitID differs.
                    var formAttachment = issue.IssueItemFormList?.Where(m => m.IssueItemID == previousPathwayStep.IssueItemID)
                        .FirstOrDefault();
                    if (formAttachment != null)
                    {
                        if (!formAttachment.UnitID.HasValue)
                        {
                            hasFormAttachment = true;
                            patientReason = "Bifogat formulär " + previousPathwayStep.Header;
                        }
                    }
                }
            }
            return (hasFormAttachment, patientReason);
        }

        /// <summary>
        /// When rescheduling, UnitID is taken from the existing booking; otherwise it stays null
        /// until set.
        /// </summary>
        public BookingManager(IssueItemBooking bookingToReschedule = null)
        {
            BookingToReschedule = bookingToReschedule;
            if (BookingToReschedule != null)
                UnitID = BookingToReschedule.Booking.UnitID;
        }

        /// <summary>
        /// The parameter hides the UnitID property. Segments whose UnitID equals the argument lose
        /// their slots and get null DownloadedDates, so NeedsReload will request that unit again
        /// even after DoReload has been cleared.
        /// </summary>
        public void ReloadUnitCache(int? UnitID = null)
        {
            DoReload = true;
            if (this.TimeSlotsResponse != null && this.TimeSlotsResponse.TimeSlotUnitSegmentResponseList != null)
            {
                foreach (var timeSlotUnitSegmentResponse in this.TimeSlotsResponse.TimeSlotUnitSegmentResponseList)
                {
                    if (timeSlotUnitSegmentResponse.UnitID == UnitID)
                    {
                        timeSlotUnitSegmentResponse.DownloadedDates = null;
                        timeSlotUnitSegmentResponse.TimeSlotList = new List<TimeSlot>();
                    }
                }
            }
        }
        /// <summary>
        /// If the previous load is still running, this returns without starting a new one, and its
        /// arguments are dropped. GetTimeSlotsResponse then awaits the running task, whose result
        /// may not cover the date asked for.
        /// </summary>
        public void Load(int? unitid, int date, int? takeFirstCount = null)
        {
            if (LoadTask != null)
            {
                if (!LoadTask.IsCompleted)
                {
                    return;
                }
            }
            LoadTask = Task.Run(async delegate
            {
                DoReload = false;

                TimeSlotsResponse resp = null;
                // Reschedule fetches always use the booking's own unit and ID and ignore unitid
                // and takeFirstCount. The single returned segment is wrapped in a list so the
                // merge below can handle both kinds of response the same way.
                if (BookingToReschedule != null)
                {
                    var request = new GetRescheduleTimeSlotsRequest()
                    {
                        BookingID = BookingToReschedule.Booking.BookingID,
                        UnitID = BookingToReschedule.Booking.UnitID,
                        FromDate = date,
                        SourceAdapterID = BookingToReschedule.Booking.SourceAdapterID,
                    };
                    var data = await ServiceClient.Post<GetRescheduleTimeSlotsResponse, GetRescheduleTimeSlotsRequest>("GetRescheduleTimeSlots", request);
                    if (data != null)
                    {
                        resp = new TimeSlotsResponse()
                        {
                            Result = data.Result,
                            TimeSlotUnitSegmentResponseList = data.TimeSlotUnitSegmentResponse == null
                                ? null
                                : new List<TimeSlotUnitSegmentResponse>() { data.TimeSlotUnitSegmentResponse }
                        };
                    }
                }
                else
                {
                    var request = new GetUnitTimeSlotsRequest();
                    // A null ProductID is sent as 0. Without unitid no filter list is sent, so the
                    // service picks the units and dates itself.
                    request.ProductID = BookingInfo.ProductID ?? 0;
                    request.TakeFirstCount = takeFirstCount;
                    if (unitid != null)
                    {
                        request.UnitTimeSlotFilterList = new List<UnitTimeSlotFilter>()
                        {
                            new UnitTimeSlotFilter() { UnitID = unitid.Value, FromDate = date }
                        };
                    }
                    var data = await ServiceClient.Post<GetUnitTimeSlotsResponse,
                        GetUnitTimeSlotsRequest>("GetUnitTimeSlots", request);
                    if (data != null)
                    {
                        resp = new TimeSlotsResponse()
                        {
                            Result = data.Result,
                            TimeSlotUnitSegmentResponseList = data.TimeSlotUnitSegmentResponseList
                        };
                    }
                }

                // The rewrite to OK also lets ServiceClient.IsOk pass below, so these results are
                // merged into the cache instead of replacing it.
                if (resp != null && resp.Result.ResultCode == ResultCode.LogicalError.ToString())
                    resp.Result.ResultCode = ResultCode.OK.ToString(); // we show results and let the user solve it in UI

                // Every write to TimeSlotsResponse made by Load happens inside this main-thread
                // callback.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    // On the first load the response is taken as it is, and only the
                    // DownloadedDates of each segment are filled in.
                    if (this.TimeSlotsResponse == null)
                    {
                        this.TimeSlotsResponse = resp;
                        if (this.TimeSlotsResponse == null || this.TimeSlotsResponse.TimeSlotUnitSegmentResponseList == null)
                            return;
                        for (int i = 0; i < this.TimeSlotsResponse.TimeSlotUnitSegmentResponseList.Count(); i++)
                        {
                            TimeSlotUnitSegmentResponse cachedUnitSegment = this.TimeSlotsResponse.TimeSlotUnitSegmentResponseList.ElementAt(i);
                            var tmpDownloadedDates = cachedUnitSegment.DownloadedDates ?? new List<int>();
                            // Without takeFirstCount the whole range was fetched, so every
                            // available date in FromDate..ToDate counts as downloaded. Example:
                            // AvailableDates {5, 9, 14}, FromDate 5, ToDate 10 gives
                            // DownloadedDates {5, 9}.
                            if (!takeFirstCount.HasValue)
                            {
                                cachedUnitSegment.DownloadedDates = tmpDownloadedDates.Union(cachedUnitSegment.AvailableDates.Where(m => m >= cachedUnitSegment.FromDate && m <=
                                                                                                                        cachedUnitSegment.ToDate)).ToList();
                            }
                            else if (cachedUnitSegment.AvailableDates.Count() == 0)
                                cachedUnitSegment.DownloadedDates = tmpDownloadedDates;
                            else
                                cachedUnitSegment.DownloadedDates = null;
                            this.TimeSlotsResponse.TimeSlotUnitSegmentResponseList[i] = cachedUnitSegment;
                        }
                    }
                    else
                    {
                        // A response that is null or not OK replaces the whole cache, which may
                        // leave it null, so the next NeedsReload fetches everything again.
                        if (ServiceClient.IsOk(resp))
                        {
                            this.TimeSlotsResponse.Result = resp.Result;
                            var tSrList = this.TimeSlotsResponse.TimeSlotUnitSegmentResponseList ?? new List<TimeSlotUnitSegmentResponse>();
                            foreach (var unitSegment in resp.TimeSlotUnitSegmentResponseList ?? new List<TimeSlotUnitSegmentResponse>())
                            {
                                // An existing segment is matched on the UnitID of the returned
                                // segment.
                                var cachedUnitSegment = tSrList.FirstOrDefault(m => m.UnitID == unitSegment.UnitID);
                                if (cachedUnitSegment == null)
                                {
                                    // A new unit gets the same DownloadedDates rules as on the
                                    // first load, except that with takeFirstCount and some
                                    // available dates the value it came with is kept.
                                    if (!takeFirstCount.HasValue)
                                    {
                                        unitSegment.DownloadedDates = unitSegment.AvailableDates.Where(m => m >= unitSegment.FromDate && m <= unitSegment.ToDate).ToList();
                                    }
                                    else if (unitSegment.AvailableDates.Count() == 0)
                                        unitSegment.DownloadedDates = new List<int>();
                                    tSrList.Add(unitSegment);
                                }
                                else
                                {
                                    if (cachedUnitSegment.TimeSlotList == null)
                                        cachedUnitSegment.TimeSlotList = new List<TimeSlot>();
                                    // Cached slots inside the new FromDate..ToDate range are
                                    // dropped, because the response supplies that range again at
                                    // the AddRange below and would otherwise be duplicated.
                                    cachedUnitSegment.TimeSlotList = cachedUnitSegment.TimeSlotList.Where(m => m.StartTime.Date < unitSegment.FromDate.IntToDate() || m.StartTime.Date > unitSegment.ToDate.IntToDate()).ToList();
                                    cachedUnitSegment.AvailableDates = unitSegment.AvailableDates;
                                    if (cachedUnitSegment.AvailableDates == null)
                                        cachedUnitSegment.AvailableDates = new List<int>();
                                    // Slots on dates that are no longer in the new AvailableDates
                                    // are dropped too. Example: cached slots on dates 3 and 12,
                                    // new range 5..10, new AvailableDates {3, 7}: the slot on 12
                                    // goes and the slot on 3 stays.
                                    cachedUnitSegment.TimeSlotList = cachedUnitSegment.TimeSlotList.Where(m => cachedUnitSegment.AvailableDates.Contains(JSONHelper.DateToInt(m.StartTime.Date))).ToList();
                                    var tmpDownloadedDates = cachedUnitSegment.DownloadedDates ?? new List<int>();
                                    // New downloaded dates are added to the old ones, so earlier
                                    // ranges stay marked as downloaded. With takeFirstCount the
                                    // rules of the first load apply.
                                    if (!takeFirstCount.HasValue)
                                        cachedUnitSegment.DownloadedDates = tmpDownloadedDates.Union(cachedUnitSegment.AvailableDates.Where(m => m >= unitSegment.FromDate && m <=
                                                                                                                               unitSegment.ToDate)).ToList();
                                    else if (cachedUnitSegment.AvailableDates.Count() == 0)
                                        cachedUnitSegment.DownloadedDates = new List<int>();
                                    else
                                        cachedUnitSegment.DownloadedDates = null;
                                    // The response segment's TimeSlotList must not be null here,
                                    // since AddRange throws on null.
                                    cachedUnitSegment.TimeSlotList.AddRange(unitSegment.TimeSlotList);
                                    // The reused cached segment is moved to the end of the list,
                                    // so segment order follows the order of merging.
                                    tSrList.RemoveAll(m => m.UnitID == unitSegment.UnitID);
                                    tSrList.Add(cachedUnitSegment);
                                }
                            }

                            // Written back because tSrList is a new list when the cached one was
                            // null.
                            this.TimeSlotsResponse.TimeSlotUnitSegmentResponseList = tSrList;

                        }
                        else
                        {
                            this.TimeSlotsResponse = resp;
                        }
                    }
                });
                return;
            });
        }
        /// <summary>
        /// When the cache already covers the request, it returns at once without awaiting anything.
        /// Otherwise it returns whatever the cache holds once LoadTask ends, which may be null
        /// after a failed fetch.
        /// </summary>
        public async Task<TimeSlotsResponse> GetTimeSlotsResponse(int? unitid, int date, int? takeFirstCount = null)
        {
            if (NeedsReload(unitid, date, takeFirstCount))
                Load(unitid, date, takeFirstCount);
            else
                return this.TimeSlotsResponse;
            await LoadTask;
            return this.TimeSlotsResponse;

        }
        /// <summary>
        /// A reload is needed when nothing is cached, a reload was requested, or the segment list
        /// is null. Without a unit, it is needed when any cached slot has already started. For a
        /// unit, it is needed when the unit has no segment, its downloaded dates are unknown, or
        /// date is available but not yet downloaded.
        /// </summary>
        public bool NeedsReload(int? unitid, int date, int? takeFirstCount = null)
        {
            if (this.TimeSlotsResponse == null || DoReload)
            {
                return true;
            }
            if (this.TimeSlotsResponse.TimeSlotUnitSegmentResponseList == null)
                return true;
            if (unitid == null && HasPassedDates(this.TimeSlotsResponse.TimeSlotUnitSegmentResponseList))
                return true;
            if (unitid != null)
            {
                var unitSegment = TimeSlotsResponse.TimeSlotUnitSegmentResponseList.FirstOrDefault(m => m.UnitID == unitid);
                if (unitSegment == null)
                    return true;
                if (unitSegment.DownloadedDates == null)
                    return true;
                if (unitSegment.AvailableDates.Contains(date) && !unitSegment.DownloadedDates.Contains(date))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// PathwayStep supplies BehaviourNodeID and IssueProcessID; everything else is copied from
        /// BookingInfo. SaveGUID comes from the same BookingInfo, so repeated requests built from
        /// one BookingInfo carry the same GUID.
        /// </summary>
        public MakeBookingRequest GetMakeBookingRequest()
        {
            var request = new MakeBookingRequest()
            {
                IssueID = BookingInfo.IssueID,
                PersonalNumber = BookingInfo.PersonalNumber,
                SourceID = BookingInfo.SourceID,
                UnitID = BookingInfo.UnitID,
                StartTime = BookingInfo.StartTime,
                EndTime = BookingInfo.EndTime,
                SourceTimeTypeID = BookingInfo.SourceTimeTypeID,
                SourceResourceID = BookingInfo.SourceResourceID,
                Header = BookingInfo.Header,
                PatientReason = BookingInfo.PatientReason,
                AgentID = BookingInfo.AgentID,
                OfferID = BookingInfo.OfferID,
                GivenOfferID = BookingInfo.GivenOfferID,
                ProductID = BookingInfo.ProductID,
                BehaviourNodeID = PathwayStep.BehaviourNodeID,
                IssueProcessID = PathwayStep.IssueProcessID,
                SourceAdapterID = BookingInfo.SourceAdapterID,
                SaveGUID = BookingInfo.SaveGUID
            };
            return request;
        }

        /// <summary>
        /// Only BookingID comes from the booking being rescheduled; the new time, unit and resource
        /// are read from BookingInfo. Unlike the make-booking request, it sends the time type and
        /// resource names as well.
        /// </summary>
        public RescheduleBookingRequest GetRescheduleBookingRequest()
        {
            var request = new RescheduleBookingRequest()
            {
                BookingID = BookingToReschedule.Booking.BookingID,
                PersonalNumber = BookingInfo.PersonalNumber,
                UnitID = BookingInfo.UnitID,
                StartTime = BookingInfo.StartTime,
                EndTime = BookingInfo.EndTime,
                SourceTimeTypeID = BookingInfo.SourceTimeTypeID,
                SourceTimeTypeName = BookingInfo.SourceTimeTypeName,
                SourceResourceID = BookingInfo.SourceResourceID,
                SourceResourceName = BookingInfo.SourceResourceName,
                SourceAdapterID = BookingInfo.SourceAdapterID
            };
            return request;
        }

        /// <summary>
        /// Compares each slot start with local DateTime.Now. Segments with a null slot list are
        /// skipped.
        /// </summary>
        private bool HasPassedDates(List<TimeSlotUnitSegmentResponse> timeSlotUnitSegmentResponseList)
        {
            foreach (var timeSlotUnitSegmentResponse in timeSlotUnitSegmentResponseList)
            {
                if (timeSlotUnitSegmentResponse.TimeSlotList != null)
                {
                    if (timeSlotUnitSegmentResponse.TimeSlotList.Any(m => m.StartTime < DateTime.Now))
                        return true;
                }
            }
            return false;
        }
    }

    public class TimeSlotsResponse : Response
    {

        public List<TimeSlotUnitSegmentResponse> TimeSlotUnitSegmentResponseList { get; set; }
    }

    public class BookingInfo
    {
        /// <summary>
        /// SaveGUID is created once per BookingInfo and its setter is private, so it changes only
        /// here. If creating it throws, SaveGUID stays null and the instance is still usable; an
        /// alert is shown only on a test server and is not awaited.
        /// </summary>
        public BookingInfo()
        {
            try
            {
                SaveGUID = Guid.NewGuid();
            }
            catch (Exception ex)
            {
                if (App.Current.IsTestServer())
                {
                    var message = "Kunde ej generera GUID på denna enhet, fortsätter med null - " + ex.Message;
                    Application.Current.MainPage.DisplayAlert("Fel vid generering av GUID", message, "OK");
                }
            }
        }

        public int? IssueID { get; set; }

        public string PersonalNumber { get; set; }

        public string SourceID { get; set; }

        public int UnitID { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string SourceTimeTypeID { get; set; }

        public string SourceTimeTypeName { get; set; }

        public string SourceResourceID { get; set; }

        public string SourceResourceName { get; set; }

        public string Header { get; set; }

        public string PatientReason { get; set; }

        public string AgentID { get; set; }

        public int? OfferID { get; set; }

        public int? ProductID { get; set; }

        public bool UseUnitIDList { get; set; }

        public List<int> UnitIDList { get; set; }

        public int? GivenOfferID { get; internal set; }

        public int? SourceAdapterID { get; set; }

        public Guid? SaveGUID { get; private set; }
    }
}
