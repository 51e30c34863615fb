// Stand-in for the backend's lab orders (sampling and test kits): the data file's lab products
// and unit offers, orders saved as lab items of the issue, test kits, undo, and results (given
// by the data file through SetLabResult).
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.EP;

namespace Backend
{
    /// <summary>How a lab product is ordered, and under which of Data.EPUnitOffers.</summary>
    public class LabProduct
    {
        public int ProductID, MaterialHandling;
        public bool IsImpersonalTestKit, HasPreOrderDescription, MaterialPickedUpByResident;
        public bool? RegisterTestkitBeforeOrder;
        public string ProductDescription;
        public List<int> UnitOfferIDList = new();
    }

    public partial class State
    {
        readonly Dictionary<int, (Report Report, int? InsightResultTypeID)> labResults = new();

        /// <summary>The orders as they were posted (delivery address, order key...), by issue item ID.</summary>
        public readonly Dictionary<int, SaveLabOrderRequest> LabOrderRequests = new();

        IEnumerable<IssueItemEP> LabOrdersOf(string pnr, int unitOfferID) => IssuesOf(pnr).SelectMany(m => m.IssueItemEPList).Where(m => m.EPUnitOfferID == unitOfferID && !m.IsUndone);

        static string CheckTestkit(IEnumerable<Issue> issues, string testkitNumber)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(testkitNumber ?? "", "^[A-Za-z0-9]{16}$"))
                throw Error("Provtagningskitets nummer är ogiltigt.");
            if (issues.SelectMany(m => m.IssueItemEPList).Any(m => m.TestkitNumber == testkitNumber))
                throw Error("Provtagningskitet är redan registrerat.");
            return testkitNumber;
        }

        IssueItemEP Order(Issue issue, EPUnitOffer unitOffer, int? unitID, string header, int? behaviourNodeID, int productID)
        {
            var item = new IssueItemEP { IssueItemID = NewID(), IssueID = issue.IssueID, UnitID = unitID, Header = header ?? unitOffer.OwnerUnitName, SavedTimestamp = DateTime.Now, OrderStatus = "Beställd", EPUnitOfferID = unitOffer.UnitOfferID };
            issue.IssueItemEPList.Add(item);
            Attach(issue, behaviourNodeID, m => m.PathwayProductList.Any(p => p.ProductID == productID), item.IssueItemID.ToString(), 2, item.Header);
            return item;
        }

        /// <summary>For the seed: the lab's result of an order arrives.</summary>
        public void SetLabResult(int issueItemID, Report report, int? insightResultTypeID)
        {
            lock (this)
            {
                var item = Item<IssueItemEP>(null, issueItemID).Item;
                labResults[issueItemID] = (report, insightResultTypeID);
                item.HasLabResult = true;
                item.OrderStatus = "Provsvar klart";
            }
        }

        [Api]
        public GetEPUnitOffersResponse GetEPUnitOffers(Call c, GetEPUnitOffersRequest r)
        {
            var product = Data.LabProducts.FirstOrDefault(m => m.ProductID == r.ProductID) ?? throw Error("Provtagningen finns inte.");
            var profile = Resident(c.Subject).Profile;
            var offers = Data.EPUnitOffers.Where(m => product.UnitOfferIDList.Contains(m.UnitOfferID) && m.VisibleForPatient).Select(Copy).ToList();
            offers.ForEach(m => { m.UsedOffersCount = LabOrdersOf(c.Subject, m.UnitOfferID).Count(); m.UsedOfferLatest = LabOrdersOf(c.Subject, m.UnitOfferID).Max(n => (DateTime?)n.SavedTimestamp); });
            return new GetEPUnitOffersResponse
            {
                EPUnitOfferList = offers, IsImpersonalTestKit = product.IsImpersonalTestKit, RegisterTestkitBeforeOrder = product.RegisterTestkitBeforeOrder,
                HasPreOrderDescription = product.HasPreOrderDescription, MaterialPickedUpByResident = product.MaterialPickedUpByResident,
                ProductDescription = product.ProductDescription, MaterialHandling = product.MaterialHandling,
                Address1 = profile.Address1, Address2 = profile.Address2, PostalCode = profile.PostalCode, City = profile.City,
            };
        }

        /// <summary>A unit offer may be used a number of times, with days between (0: no limit).</summary>
        [Api]
        public SaveLabOrderResponse SaveLabOrder(Call c, SaveLabOrderRequest r)
        {
            var order = r.IssueItemEP ?? throw Error("Beställningen saknas.");
            foreach (var text in new[] { r.Address1, r.Address2, r.PostalCode, r.City, r.OrderKey, r.IssueHeader })
                CheckText(text);
            var unitOffer = Data.EPUnitOffers.FirstOrDefault(m => m.UnitOfferID == order.EPUnitOfferID) ?? throw Error("Provtagningen finns inte.");
            var used = LabOrdersOf(c.Subject, unitOffer.UnitOfferID).ToList();
            if (unitOffer.OfferCanBeUsedNumberOfTimes > 0 && used.Count >= unitOffer.OfferCanBeUsedNumberOfTimes)
                throw Error(unitOffer.BalanceEmptyResidentText);
            if (unitOffer.OfferRepeatableAfterNumberOfDays > 0 && used.Any(m => m.SavedTimestamp.Date.AddDays(unitOffer.OfferRepeatableAfterNumberOfDays) > DateTime.Today))
                throw Error($"Provtagningen kan beställas igen {used.Max(m => m.SavedTimestamp).Date.AddDays(unitOffer.OfferRepeatableAfterNumberOfDays):yyyy-MM-dd}.");
            if (unitOffer.OrderKeyRequired && string.IsNullOrWhiteSpace(r.OrderKey))
                throw Error("Beställningsnyckel saknas.");
            if (!string.IsNullOrEmpty(order.TestkitNumber) && Issues.SelectMany(m => m.IssueItemEPList).Any(m => m.TestkitNumber == order.TestkitNumber))
                throw Error("Provtagningskitet är redan beställt.", "ResultCodeEPOrderAlreadySaved");
            if (order.TestkitNumber != null)
                CheckTestkit(Issues, order.TestkitNumber);
            var issue = IssueFor(c, order.IssueID, r.OfferID, r.GivenOfferID, r.IssueHeader ?? order.Header);
            var item = Order(issue, unitOffer, order.UnitID, order.Header, r.BehaviourNodeID, r.ProductID);
            item.TestkitNumber = order.TestkitNumber;
            if (order.TestkitNumber != null)
                item.OrderStatus = $"Prov taget {r.TestkitSampleDrawDateTime:yyyy-MM-dd HH:mm}";
            LabOrderRequests[item.IssueItemID] = r;
            return new SaveLabOrderResponse { IssueID = issue.IssueID, IssueItemID = item.IssueItemID };
        }

        [Api]
        public CheckTestkitNumberResponse CheckTestkitNumber(Call c, CheckTestkitNumberRequest r)
        {
            CheckTestkit(Issues, r.TestkitNumber);
            return new CheckTestkitNumberResponse();
        }

        [Api]
        public RegisterTestkitNumberResponse RegisterTestkitNumber(Call c, RegisterTestkitNumberRequest r)
        {
            var item = Item<IssueItemEP>(c, r.IssueItemID).Item;
            if (item.IsUndone)
                throw Error("Beställningen är ångrad.");
            item.TestkitNumber = CheckTestkit(Issues, r.TestkitNumber);
            item.OrderStatus = $"Prov taget {r.SampleDrawDateTime:yyyy-MM-dd HH:mm}";
            return new RegisterTestkitNumberResponse();
        }

        [Api]
        public GetIssueItemLabResultResponse GetIssueItemLabResult(Call c, GetIssueItemLabResultRequest r)
        {
            Item<IssueItemEP>(c, r.IssueItemID);
            var result = labResults.TryGetValue(r.IssueItemID, out var found) ? found : throw Error("Provsvaret har inte kommit än.");
            return new GetIssueItemLabResultResponse { Report = result.Report, InsightResultTypeID = result.InsightResultTypeID };
        }

        [Api]
        public SetIssueItemLabResultReadResponse SetIssueItemLabResultRead(Call c, SetIssueItemLabResultReadRequest r)
        {
            Item<IssueItemEP>(c, r.IssueItemID).Item.ReadByResidentTimeStamp ??= DateTime.Now;
            return new SetIssueItemLabResultReadResponse();
        }

        /// <summary>An order can be undone until its result has come; its step is freed.</summary>
        [Api]
        public UndoLabOrderResponse UndoLabOrder(Call c, UndoLabOrderRequest r)
        {
            var (issue, item) = Item<IssueItemEP>(c, r.IssueItemID);
            if (item.IsUndone || item.HasLabResult)
                throw Error(item.IsUndone ? "Beställningen är redan ångrad." : "Provsvaret har redan kommit.");
            item.IsUndone = true;
            item.OrderStatus = "Ångrad";
            Detach(issue, item.IssueItemID.ToString());
            return new UndoLabOrderResponse();
        }
    }
}
