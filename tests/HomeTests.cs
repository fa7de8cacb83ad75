/*
 * Checks the home screen after sign-in: its three figures and the screen each menu entry opens. It
 * also covers the side menu opened by the image or a left swipe and closed by a right swipe or a
 * touch, push notifications that open a request, and the push token kept in prefs and sent to the
 * back office.
 */
using System;
using System.Linq;
using Android.Host;
using Android.Widget;
using AndroidGesture.Classes;
using Firebase.Iid;
using Xunit;

namespace AndroidGesture.Tests
{
    public class HomeTests : AppTest
    {
        [Fact]
        public void HomeShowsFiguresAndEachMenuEntryOpensItsScreen()
        {
            SignIn();
            // These are the seeded request count and the two amounts that home shows.
            Assert.Equal(new[] { "3", "37432.5", "10185" }, new[] { Device.Text("requests"), Device.Text("cash"), Device.Text("ConfirmedDeposit") });

            // Menu entries 0 to 6 in order; entries 5 and 6 share one report screen, which shows a
            // different header for each.
            var screens = new[] { typeof(ConfirmedDeliveryRequest), typeof(PostponedDeliveryRequest), typeof(SetupDeliveryRequest),
                typeof(AllInvoicesForInstall), typeof(InventoryReport), typeof(NotPaidInvoicesReport), typeof(NotPaidInvoicesReport) };
            for (int entry = 0; entry < screens.Length; entry++)
            {
                OpenMenuEntry(entry);
                Assert.Equal(screens[entry], Device.Current.GetType());
                Device.Back();
                Assert.IsType<MainActivity>(Device.Current);
            }
            Device.Click("imgVwMain");
            // Menu row 7 is the version line, not a screen.
            Assert.Equal("Version: 1", Device.Rows("lvMenuMain")[7]);
        }

        [Fact]
        public void MenuOpensBySwipeLeftAndClosesBySwipeRightOrATap()
        {
            SignIn();
            Func<bool> menuShown = () => Device.Find<ListView>("lvMenuMain").IsShown;
            Device.Swipe("left");
            Assert.True(menuShown());
            Device.Swipe("right");
            Assert.False(menuShown());
            Device.Swipe("left");
            Device.Touch();
            Assert.False(menuShown());
        }

        [Fact]
        public void PushMessageNotifiesAndItsTapOpensThatRequest()
        {
            SignIn();
            Device.Push("101", "طلب جديد", "طلب توصيل 101");
            Assert.Equal("طلب جديد", Device.Notifications.Single().Title);
            // Tapping the notification opens the details of the docNo that came with the push.
            Device.TapNotification();
            Assert.IsType<ConfirmDeliveryRequestDetails>(Device.Current);
            Assert.Equal("رقم الطلب : 101", Device.Text("lblInvoiceNo"));

            // A second push before the first is tapped opens its own request.
            Device.Push("103");
            Device.Push("102");
            Device.TapNotification();
            // After two pushes, 103 and then 102, the tap opens 102.
            Assert.Equal("رقم الطلب : 102", Device.Text("lblInvoiceNo"));

            // A push without a docNo is reported as the server error, not a crash.
            Device.Push(null);
            Assert.StartsWith("حدث خطأ بالخادم", Device.Toasts.Last());
        }

        [Fact]
        public void PushTokenIsRefreshedIntoPrefsAndSentWhenHomeHasNone()
        {
            SignIn();
            string token = FirebaseInstanceId.Instance.Token;
            // Sign-in stores the current Firebase token both in prefs under "fbtoken" and in
            // UserClient.fbtoken.
            Assert.Equal(token, Device.Run(() => LocalData.prefs.GetString("fbtoken", null)));
            Assert.Equal(token, UserClient.fbtoken);

            Device.Run(() => UserClient.fbtoken = null);
            // With the static cleared, going to the inventory screen and back to home sends the
            // token again, so the static and the back-office user both hold it.
            OpenMenuEntry(4);
            Device.Back();
            Assert.Equal(token, UserClient.fbtoken);
            Assert.Equal(token, Locked(db => db.Users[0].Token));
        }
    }
}
