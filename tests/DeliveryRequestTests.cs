/*
 * Drives the three delivery-request lists (new, postponed and installation) and their details and
 * comments screens through the emulated device. It checks the list rows against the seeded leads
 * and the saved changes against the back office. Rows are found by the ":  " plus lead id that
 * each row carries, and menu entries 0, 1 and 2 pick the lists.
 */
using System;
using System.Globalization;
using System.Linq;
using Android.Host;
using Xunit;

namespace AndroidGesture.Tests
{
    public class DeliveryRequestTests : AppTest
    {
        /// <summary>
        /// Formats a date the way the date box shows it: month, day and four-digit year, without
        /// leading zeros, in the invariant culture so that the test's machine culture does not
        /// matter.
        /// </summary>
        static string Day(int daysAgo) => DateTime.Today.AddDays(-daysAgo).ToString("M/d/yyyy", CultureInfo.InvariantCulture);

        [Fact]
        public void NewRequestsListTodayAndSearchByPhoneDateOrAll()
        {
            SignIn();
            OpenMenuEntry(0);
            // The new-requests list opens on today's date with two rows, newest lead first.
            Assert.Equal(Day(0), Device.Text("txtDate"));
            Assert.Equal(2, Device.Rows("listViewDR").Count);
            Assert.Contains(":  102", Device.Rows("listViewDR")[0]);

            Device.Type("txtPhone", "01001234567");
            Device.Click("btnSearch");
            // A phone search on its own narrows the list to lead 101.
            Assert.Contains(":  101", Device.Rows("listViewDR").Single());

            Device.Type("txtPhone", "");
            Device.Type("txtDate", Day(2));
            Device.Click("btnSearch");
            // Clearing the phone and typing a date two days back narrows the list to lead 103.
            Assert.Contains(":  103", Device.Rows("listViewDR").Single());

            Device.Type("txtPhone", "0999");
            Device.Click("btnSearch");
            // Phone and date filters combine: a phone that matches nothing leaves the list empty
            // even though the date matches.
            Assert.Empty(Device.Rows("listViewDR"));

            Device.Click("btnAll");
            // All shows the three rows regardless of the filters; a tapped row opens details whose
            // "src" extra is "s" for this list.
            Assert.Equal(3, Device.Rows("listViewDR").Count);
            Device.Tap("listViewDR", RowOf("listViewDR", ":  103"));
            Assert.Equal("رقم الطلب : 103", Device.Text("lblInvoiceNo"));
            Assert.Equal("s", Device.Current.Intent.GetStringExtra("src"));
        }

        [Fact]
        public void DetailsOpenTheMapAndPostponeNeedsNotesThenSavesStatusReasonAndMessage()
        {
            SignIn();
            OpenRequest(0, 101);
            Assert.Equal("أسم العميل : Hassan Ali", Device.Text("lblName"));
            Assert.Equal("الصنف : Solar Heater 200L", Device.Text("lblDate"));
            Device.Click("lnkMap");
            // The map link opens exactly one URL, a maps query for this request.
            Assert.Equal("https://maps.google.com/?q=30.0444,31.2357", Device.OpenedUrls.Single());

            Device.Check("cbxPostponed");
            Device.Select("actionsSpinner", 2);
            // Notes of a single space count as empty: saving shows the postpone-notes toast and no
            // confirm dialog.
            Device.Type("txtnotes", " ");
            Device.Click("btnSave");
            Assert.Equal("أدخل ملاحظات التأجيل", Device.Toasts.Last());
            Assert.Null(Device.Dialog);

            Device.Type("txtnotes", "Customer asked for Sunday");
            Device.Click("btnSave");
            // With notes present, saving first asks for confirmation, and the record is written
            // only after Yes.
            Device.Yes();
            Assert.Equal("تم الحفظ", Device.Toasts.Last());
            var lead = Locked(db => db.Leads.Single(l => l.Id == 101));
            // Spinner position 2 is stored as action 3 in both the delivery and the agent action
            // fields.
            Assert.Equal(3, lead.DeliveryActionId);
            Assert.Equal(3, lead.AgentActionId);
            Assert.Contains(Locked(db => db.Messages.ToList()), m => m.DocId == 101 && m.Body == "Customer asked for Sunday");

            // Saving returns to the new-requests list, and after a refresh lead 101 is no longer
            // listed there.
            Assert.IsType<ConfirmedDeliveryRequest>(Device.Current);
            Device.Refresh("listViewDR");
            Assert.DoesNotContain(Device.Rows("listViewDR"), r => r.Contains(":  101"));
        }

        [Fact]
        public void PostponedRequestsListThePostponedOnesWithTheirReason()
        {
            SignIn();
            OpenMenuEntry(1);
            // Before All, only lead 104 is listed; All adds one more postponed row.
            Assert.Contains(":  104", Device.Rows("listViewDR").Single());
            Device.Click("btnAll");
            Assert.Equal(2, Device.Rows("listViewDR").Count);
            Device.Tap("listViewDR", RowOf("listViewDR", ":  104"));
            // Opening a postponed request restores its ticked box and spinner position 1.
            Assert.True(Device.Find<Android.Widget.CheckBox>("cbxPostponed").Checked);
            Assert.Equal(1, Device.Selection("actionsSpinner"));
        }

        [Fact]
        public void InstallationRequestsListSearchRefreshAndOpenForSetup()
        {
            SignIn();
            OpenMenuEntry(2);
            Assert.Contains(":  106", Device.Rows("listViewDR").Single());
            Device.Type("txtPhone", "0999");
            Device.Click("btnSearch");
            Assert.Empty(Device.Rows("listViewDR"));
            Device.Click("btnAll");
            Assert.Equal(2, Device.Rows("listViewDR").Count);

            // Deactivating lead 106 in the back office and refreshing leaves only 107; its details
            // carry "src" "i", which sets it apart from the new list's "s".
            lock (BackOffice.Sync) BackOffice.Data.Leads.Single(l => l.Id == 106).Active = false;
            Device.Refresh("listViewDR");
            Assert.Contains(":  107", Device.Rows("listViewDR").Single());
            Device.Tap("listViewDR", 0);
            Assert.Equal("رقم الطلب : 107", Device.Text("lblInvoiceNo"));
            Assert.Equal("i", Device.Current.Intent.GetStringExtra("src"));
        }

        [Fact]
        public void CommentsShowHtmlAsTextAndAddOne()
        {
            SignIn();
            OpenRequest(0, 101);
            Device.Click("btnComments");
            Assert.IsType<DeliveryRequestComments>(Device.Current);
            // The seeded comment is shown as plain text, with its ampersand as a literal
            // character.
            Assert.Contains(Device.Rows("listViewDR"), r => r.Contains("Customer prefers morning delivery & asks for a call first."));

            Device.Type("txtComment", "Left at the gate");
            Device.Click("btnAddComment");
            // Adding a comment appends a third row carrying both the text and the signed-in user's
            // name.
            Assert.Equal(3, Device.Rows("listViewDR").Count);
            Assert.Contains(Device.Rows("listViewDR"), r => r.Contains("Left at the gate") && r.Contains("Ahmed Sales"));
        }
    }
}
