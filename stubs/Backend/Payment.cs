// Stand-in for the visit-fee payment and its hosted checkout page, and for check-in. A payment
// stays unpaid: only MarkPaymentPaid, which a test calls itself, makes it paid.
using _WELVOTRO.MobileCommon;

namespace Backend
{
    public class PaymentOrder
    {
        public string OrderID, IssueItemID;
        public Payment Payment;
    }

    public partial class State
    {
        const int Pending = 1, Paid = 3;
        public readonly List<PaymentOrder> PaymentOrders = new();
        readonly Dictionary<string, VisitRegistration> visits = new();

        static string AmountText(int amount) => $"{amount / 100},{amount % 100:00} kr";

        PaymentOrder PaidOrder(string issueItemID) => PaymentOrders.FirstOrDefault(m => m.IssueItemID == issueItemID && m.Payment.PaymentStatus == Paid);

        PaymentOrder OrderOf(Call c, string orderID)
        {
            var order = PaymentOrders.FirstOrDefault(m => m.OrderID == orderID) ?? throw Error("Betalningen finns inte.");
            Item<IssueItemBooking>(c, int.Parse(order.IssueItemID));
            return order;
        }

        VisitRegistration CheckIn(IssueItemBooking item, string name)
        {
            item.Booking.IsCheckedIntoSourceSystem = true;
            return visits[item.IssueItemID] = new VisitRegistration { RegisteredByResidentName = name, SourceCounterID = "1", SourceReceiptID = NewID().ToString(), SourceRegistrationDocumentID = NewID().ToString(), UpdatedTimestamp = DateTime.Now };
        }

        /// <summary>For tests: the booking's latest payment becomes paid, and the visit checked in.</summary>
        public void MarkPaymentPaid(int issueItemID)
        {
            lock (this)
            {
                var order = PaymentOrders.Last(m => m.IssueItemID == issueItemID.ToString());
                order.Payment.PaymentStatus = Paid;
                order.Payment.PaymentInstrument = (int)Payment.PaymentInstrumentEnum.CreditCard;
                order.Payment.PaymentOrderExternalUpdatedTimestamp = DateTime.Now;
                order.Payment.PaidTransactionNumber = NewID();
                CheckIn(Item<IssueItemBooking>(null, issueItemID).Item, order.Payment.CreatedByResidentName);
            }
        }

        [Api]
        public GetFeeAndPaymentInfoResponse GetFeeAndPaymentInfo(Call c, GetFeeAndPaymentInfoRequest r)
        {
            var item = Item<IssueItemBooking>(c, r.IssueItemID).Item;
            var payment = PaymentOrders.LastOrDefault(m => m.IssueItemID == item.IssueItemID)?.Payment;
            return new GetFeeAndPaymentInfoResponse
            {
                Fee = new Fee { NetAmount = fees[item.IssueItemID] },
                Payment = payment,
                VisitRegistration = visits.GetValueOrDefault(item.IssueItemID),
                ReceiptAmountText = AmountText(payment?.Amount ?? fees[item.IssueItemID]),
            };
        }

        [Api]
        public InitializePaymentResponse InitializePayment(Call c, InitializePaymentRequest r)
        {
            var item = Item<IssueItemBooking>(c, r.IssueItemID).Item;
            if (item.IsCancelled)
                throw Error("Bokningen är avbokad.");
            if (PaidOrder(item.IssueItemID) != null)
                return new InitializePaymentResponse { IsAlreadyPaid = true };
            if (fees[item.IssueItemID] == 0)
                throw Error("Besöket är avgiftsfritt.");
            var profile = Resident(c.Login).Profile;
            var order = new PaymentOrder
            {
                OrderID = Guid.NewGuid().ToString("N"),
                IssueItemID = item.IssueItemID,
                Payment = new Payment { PaymentStatus = Pending, Amount = fees[item.IssueItemID], IsCreatedByAgent = c.Login != c.Subject, CreatedByResidentName = profile.FirstName + " " + profile.LastName },
            };
            PaymentOrders.Add(order);
            var url = $"{c.BaseUrl}/checkout/{order.OrderID}/";
            return new InitializePaymentResponse
            {
                PaymentOrderExternalID = order.OrderID,
                JavaScriptSourceUrl = url + "script.js",
                JavaScriptContentType = "text/javascript",
                PaymentUrlReload = url + "reload",
                PaymentUrlComplete = url + "complete",
                ExternalLaunchUrlPrefixList = new() { "swish://" },
            };
        }

        [Api]
        public CompletePaymentResponse CompletePayment(Call c, CompletePaymentRequest r)
        {
            var order = OrderOf(c, r.PaymentOrderExternalID);
            bool paid = order.Payment.PaymentStatus == Paid;
            return new CompletePaymentResponse
            {
                IsPaidAndOrCheckedIn = paid,
                Payment = order.Payment,
                VisitRegistration = paid ? visits.GetValueOrDefault(order.IssueItemID) : null,
                ReceiptAmountText = paid ? AmountText(order.Payment.Amount) : null,
            };
        }

        [Api]
        public AbortPaymentResponse AbortPayment(Call c, AbortPaymentRequest r)
        {
            var order = OrderOf(c, r.PaymentOrderExternalID);
            if (order.Payment.PaymentStatus != Paid)
            {
                order.Payment.PaymentStatus = (int)PaymentStatus4US.Aborted;
                order.Payment.PaymentOrderExternalUpdatedTimestamp = DateTime.Now;
            }
            return new AbortPaymentResponse();
        }

        [Api]
        public CheckInWithoutPaymentResponse CheckInWithoutPayment(Call c, CheckInWithoutPaymentRequest r)
        {
            var item = Item<IssueItemBooking>(c, r.IssueItemID).Item;
            if (item.IsCancelled)
                throw Error("Bokningen är avbokad.");
            if (fees[item.IssueItemID] > 0)
                throw Error("Besöket måste betalas före incheckning.");
            var profile = Resident(c.Login).Profile;
            return new CheckInWithoutPaymentResponse { VisitRegistration = CheckIn(item, profile.FirstName + " " + profile.LastName), ReceiptAmountText = AmountText(0) };
        }

        /// <summary>GET with ?issueItemID=: a one-page PDF made from the paid payment or the check-in.</summary>
        [Api]
        public GetPaymentReceiptAsPdfFileResponse GetPaymentReceiptAsPdfFile(Call c, object none)
        {
            var item = Item<IssueItemBooking>(c, int.Parse(c.Query("issueItemID") ?? "0")).Item;
            var order = PaidOrder(item.IssueItemID);
            var visit = visits.GetValueOrDefault(item.IssueItemID) ?? throw Error("Det finns inget kvitto för besöket.");
            var unit = Data.Settings.UnitList.FirstOrDefault(m => m.UnitID == item.Booking.UnitID);
            return new GetPaymentReceiptAsPdfFileResponse
            {
                FileAsByteArray = Pdf("Kvitto", "", unit?.UnitName, $"Besök {item.Booking.StartTime:yyyy-MM-dd HH:mm}", $"Personnummer {c.Subject}", "",
                    $"Belopp {AmountText(order?.Payment.Amount ?? 0)}", order != null ? $"Betald {order.Payment.PaymentOrderExternalUpdatedTimestamp:yyyy-MM-dd HH:mm} av {order.Payment.CreatedByResidentName}" : "Avgiftsfritt besök",
                    $"Incheckad {visit.UpdatedTimestamp:yyyy-MM-dd HH:mm}, kvittonummer {visit.SourceReceiptID}", order != null ? $"Betalningsreferens {order.OrderID}" : ""),
            };
        }

        /// <summary>
        /// The checkout the app's payment page loads: the script it names draws the checkout into
        /// the page's container, which links to the complete and reload URLs the app watches for.
        /// </summary>
        public void MapCheckout(WebApplication app)
        {
            app.MapGet("/checkout/{orderID}/script.js", (string orderID, HttpContext ctx) =>
            {
                var url = $"{ctx.Request.Scheme}://{ctx.Request.Host}/checkout/{orderID}/";
                lock (this)
                {
                    var order = PaymentOrders.FirstOrDefault(m => m.OrderID == orderID);
                    if (order == null)
                        return Results.NotFound();
                    return Results.Content(@"var payex = { hostedView: { checkout: function (options) { return { open: function () {
  document.getElementById(options.container.checkout).innerHTML =
    '<p>Att betala: " + AmountText(order.Payment.Amount) + @"</p><p>Betalningen görs hos betaltjänsten.</p>' +
    '<p><a id=""complete"" href=""" + url + @"complete"">Slutför</a> <a id=""reload"" href=""" + url + @"reload"">Ladda om</a></p>';
  options.onEventNotification({ sourceEvent: 'OnCheckoutLoaded' });
} }; } } };", "text/javascript; charset=utf-8");
                }
            });
            app.MapGet("/checkout/{orderID}/{page}", (string orderID, string page) =>
                Results.Content($"<html><body><p>{(page == "complete" ? "Betalningen är avslutad." : "Betalningen laddas om.")}</p></body></html>", "text/html; charset=utf-8"));
        }
    }
}
