/*
 * Checks the inventory report and the two sales reports, changing the seeded back office under its
 * lock and refreshing to see each list follow the change.
 */
using System.Linq;
using Android.Host;
using Xunit;

namespace AndroidGesture.Tests
{
    public class ReportTests : AppTest
    {
        [Fact]
        public void InventoryReportListsTheWarehouseAndRefreshes()
        {
            SignIn();
            OpenMenuEntry(4);
            // Each row pairs a product with its quantity after ":  "; moving the stock for (1, 1)
            // from 8 to 6 shows up on refresh.
            Assert.Contains(Device.Rows("listView"), r => r.Contains("Solar Heater 200L") && r.Contains(":  8"));
            lock (BackOffice.Sync) BackOffice.Data.StockOf(1, 1).Qty = 6;
            Device.Refresh("listView");
            Assert.Contains(Device.Rows("listView"), r => r.Contains("Solar Heater 200L") && r.Contains(":  6"));
            RefreshFailsThenFindsNothing("listView", db => db.Stock.Clear());
        }

        [Fact]
        public void SalesReportsShowNotRemittedAndRemittedInvoices()
        {
            SignIn();
            OpenMenuEntry(5);
            // Entries 5 and 6 open the same report, told apart only by the header text.
            Assert.Equal("تقرير المبيعات الغير مورده", Device.Text("txtVwHeader"));
            Assert.Equal(3, Device.Rows("listView1").Count);
            Assert.Contains("SO206", Device.Rows("listView1")[0]);

            Device.Back();
            OpenMenuEntry(6);
            Assert.Equal("تقرير المبيعات المورده", Device.Text("txtVwHeader"));
            // A remitted row shows two orders joined by " / ".
            Assert.Contains("SO209 / SO208", Device.Rows("listView1")[0]);
            // After invoice 303 is marked paid and the list is refreshed, the remitted list holds
            // three rows.
            lock (BackOffice.Sync) BackOffice.Data.Invoices.Single(i => i.Id == 303).Paid = true;
            Device.Refresh("listView1");
            Assert.Equal(3, Device.Rows("listView1").Count);
        }
    }
}
