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
            Assert.Contains(Device.Rows("listView"), r => r.Contains("Solar Heater 200L") && r.Contains(":  8"));
            lock (BackOffice.Sync) BackOffice.Data.StockOf(1, 1).Qty = 6;
            Device.Refresh("listView");
            Assert.Contains(Device.Rows("listView"), r => r.Contains("Solar Heater 200L") && r.Contains(":  6"));

            // A failed refresh shows its error once; a later one that finds nothing empties the list.
            lock (BackOffice.Sync) BackOffice.Data.Users[0].Password = "changed";
            Device.Refresh("listView");
            Assert.Single(Device.Toasts, t => t.StartsWith("حدث خطأ بالخادم"));
            lock (BackOffice.Sync) { BackOffice.Data.Users[0].Password = "1111"; BackOffice.Data.Stock.Clear(); }
            Device.Refresh("listView");
            Assert.Single(Device.Toasts, t => t.StartsWith("حدث خطأ بالخادم"));
            Assert.Empty(Device.Rows("listView"));
        }

        [Fact]
        public void SalesReportsShowNotRemittedAndRemittedInvoices()
        {
            SignIn();
            OpenMenuEntry(5);
            Assert.Equal("تقرير المبيعات الغير مورده", Device.Text("txtVwHeader"));
            Assert.Equal(3, Device.Rows("listView1").Count);
            Assert.Contains("SO206", Device.Rows("listView1")[0]);

            Device.Back();
            OpenMenuEntry(6);
            Assert.Equal("تقرير المبيعات المورده", Device.Text("txtVwHeader"));
            Assert.Contains("SO209 / SO208", Device.Rows("listView1")[0]);
            lock (BackOffice.Sync) BackOffice.Data.Invoices.Single(i => i.Id == 303).Paid = true;
            Device.Refresh("listView1");
            Assert.Equal(3, Device.Rows("listView1").Count);
        }
    }
}
