/*
 * Bills delivery and installation requests through the sales-invoice screen, and sold orders
 * through the install-invoice screen. It then checks the invoice, stock, order and lead records in
 * the back office. Every amount shown here follows one rule: price minus discount, plus 5% tax.
 * Save clicks save and then confirms the dialog, so a refusal shows up as a toast while the
 * invoice screen stays open.
 */
using System.Linq;
using Android.Content;
using Android.Host;
using BackOffice;
using Xunit;

namespace AndroidGesture.Tests
{
    public class InvoiceTests : AppTest
    {
        /// <summary>
        /// Parses a field's text with the current culture's decimal format.
        /// </summary>
        static decimal Amount(string id) => decimal.Parse(Device.Text(id));

        /// <summary>From a request's details: bill, pick the named order, view it.</summary>
        static void BillAndView(string order)
        {
            Device.Click("btnBill");
            Assert.IsType<SalesInvoice>(Device.Current);
            // The order is chosen by its position among the spinner's items; a name that is not
            // listed gives index -1, which is passed on to Select unchanged.
            Device.Select("salesSpinner", Device.Items("salesSpinner").ToList().IndexOf(order));
            Device.Click("btnView");
        }

        static void Save()
        {
            Device.Click("btnSave");
            Device.Yes();
        }

        /// <summary>
        /// Returns null when no invoice exists for the order, which the refusal test relies on.
        /// </summary>
        Invoice InvoiceOf(int orderId) => Locked(db => db.Invoices.SingleOrDefault(i => i.OrderId == orderId));

        [Fact]
        public void DiscountRecomputesThePriceAfterTax()
        {
            // Opens the invoice screen directly, without signing in or choosing a request, so only
            // its arithmetic is tested.
            Device.Run(() => Device.Current.StartActivity(new Intent(Device.Current, typeof(SalesInvoice))));
            Device.Type("txtprice", "200");
            Device.Type("txtDiscount", "50");
            // 200 minus 50 is 150, and 150 × 1.05 gives 157.5.
            Assert.Equal(157.5m, Amount("txtpriceAfterTax"));
            Device.Type("txtDiscount", "200");
            // A discount equal to the price shows the text "00.00" rather than a computed number.
            Assert.Equal("00.00", Device.Text("txtpriceAfterTax"));
        }

        [Fact]
        public void DraftOrderWithALotIsInvoicedWithItsLot()
        {
            SignIn();
            OpenRequest(0, 102);
            BillAndView("SO202");
            Assert.Equal("Solar Heater 300L", Device.Text("lblitem"));
            Assert.Equal("SH300-0012", Device.Text("lblserial"));
            Assert.Equal(12500m, Amount("txtprice"));
            Device.Type("txtDiscount", "500");
            // 12500 − 500 = 12000, and adding 5% gives 12600.
            Assert.Equal(12600m, Amount("txtpriceAfterTax"));

            Save();
            Assert.Contains("تم إنشاء الفاتورة", Device.Toasts);
            Assert.IsType<MainActivity>(Device.Current);
            var invoice = InvoiceOf(202);
            // The invoice keeps lot 12 from the serial, the taxed total and an unpaid flag; stock
            // for the pair (1, 2) ends at 4, the lead is closed, and home's request count drops
            // from 3 to 2.
            Assert.Equal((12, 12600.0, false), (invoice.LotId, invoice.AmountTotal, invoice.Paid));
            Assert.Equal(4, Locked(db => db.StockOf(1, 2).Qty));
            Assert.False(Locked(db => db.Leads.Single(l => l.Id == 102).Active));
            Assert.Equal("2", Device.Text("requests"));
        }

        [Fact]
        public void DraftOrderWithoutASerialIsInvoicedWithoutALot()
        {
            SignIn();
            OpenRequest(1, 104);
            Device.Check("cbxPostponed");
            BillAndView("SO203");
            Assert.Equal("Water Pump 1HP + Solar Panel 450W", Device.Text("lblitem"));
            Assert.Equal("", Device.Text("lblserial"));
            Save();
            Assert.Contains("تم إنشاء الفاتورة", Device.Toasts);
            // An empty serial label saves the invoice with lot 0.
            Assert.Equal(0, InvoiceOf(203).LotId);
        }

        [Fact]
        public void InvoiceIsRefusedWhenTheProductIsNotOnTheOrderOrTheSerialHasNoLot()
        {
            SignIn();
            OpenRequest(0, 103);
            BillAndView("SO201");
            Save();
            // Order SO201 is for a different product than request 103, so the first save is
            // refused.
            Assert.Equal("خطأ .. المنتج في طلب التوصيل مختلف عنه في أمر البيع", Device.Toasts.Last());

            Device.Back();
            Device.Tap("listViewDR", RowOf("listViewDR", ":  101"));
            BillAndView("SO201");
            // On request 101 the product matches, but serial SH200-0007 has no lot, so the save is
            // refused again and no invoice is written.
            Assert.Equal("SH200-0007", Device.Text("lblserial"));
            Save();
            Assert.Equal("خطأ .. رقم السيريال غير صحيح .. رجاء مراجعة قسم العمليات", Device.Toasts.Last());
            Assert.IsType<SalesInvoice>(Device.Current);
            Assert.Null(InvoiceOf(201));
        }

        [Fact]
        public void InstallationRequestIsInvoicedFromASetupOrder()
        {
            SignIn();
            OpenRequest(2, 106);
            BillAndView("SO204");
            // The order spinner starts with a blank item, followed by the setup orders.
            Assert.Equal(new[] { "", "SO204", "SO205" }, Device.Items("salesSpinner"));
            Assert.Equal(800m, Amount("txtprice"));
            Save();
            Assert.Contains("تم إنشاء الفاتورة", Device.Toasts);
            // 800 plus 5% is 840, and billing closes lead 106.
            Assert.Equal(840.0, InvoiceOf(204).AmountTotal);
            Assert.False(Locked(db => db.Leads.Single(l => l.Id == 106).Active));
        }

        [Fact]
        public void SoldOrdersAwaitingInstallationAreDecidedByLongPress()
        {
            SignIn();
            OpenMenuEntry(3);
            Assert.Equal(2, Device.Rows("listView").Count);
            Device.Hold("listView", RowOf("listView", "SO207"));
            // Holding a sold order offers two entries; choosing the second and confirming sets its
            // setup state to 2, which takes it off the list.
            Assert.Equal(new[] { "أضافة تركيب", "بدون تركيب" }, Device.MenuEntries);
            Device.Menu(1);
            Device.Yes();
            Assert.Equal(2, Locked(db => db.Orders.Single(o => o.Id == 207).SetupState));
            Assert.Contains("SO206", Device.Rows("listView").Single());
            // The shared helper then empties the list by setting SO206 to state 2 as well.
            RefreshFailsThenFindsNothing("listView", db => db.Orders.Single(o => o.Id == 206).SetupState = 2);

            // Setting both orders back to 0 lists them again: state 0 is listed and state 2 is
            // not.
            lock (BackOffice.Sync) foreach (var o in BackOffice.Data.Orders.Where(o => o.Id == 206 || o.Id == 207)) o.SetupState = 0;
            Device.Refresh("listView");
            Assert.Equal(2, Device.Rows("listView").Count);

            Device.Hold("listView", RowOf("listView", "SO206"));
            Device.Menu(0);
            // The first entry opens the install invoice for the held order.
            Assert.IsType<InstallInvoice>(Device.Current);
            Assert.Equal("SO206", Device.Text("tvSONo"));
        }

        [Fact]
        public void InstallInvoiceForASoldOrderRecordsTheInstallation()
        {
            SignIn();
            OpenMenuEntry(3);
            Device.Hold("listView", RowOf("listView", "SO206"));
            Device.Menu(0);
            Assert.Equal("Solar Heater 200L", Device.Text("tvitems"));
            // Spinner position 2 picks order 205, whose invoice is saved with SO206 as its old
            // origin.
            Device.Select("spSO", 2);
            Device.Click("btnView");
            Assert.Equal(650m, Amount("txtPrice"));
            Device.Type("txtDiscount", "50");
            // 650 − 50 = 600, and adding 5% gives 630.
            Assert.Equal(630m, Amount("txtTaxDiscount"));

            Save();
            Assert.Contains("تم إنشاء الفاتورة", Device.Toasts);
            var invoice = InvoiceOf(205);
            Assert.Equal(("SO206", 630.0), (invoice.OriginOld, invoice.AmountTotal));
            // Recording the installation sets SO206's setup state to 1.
            Assert.Equal(1, Locked(db => db.Orders.Single(o => o.Id == 206).SetupState));
        }
    }
}
