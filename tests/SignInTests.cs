/*
 * Drives the sign-in screen: refused input and passwords, staying signed in across a restart on
 * the same data folder, intents into sign-in from notifications, sign-out, and how a back-office
 * error reaches the user.
 */
using System.Linq;
using Android.Content;
using Android.Host;
using AndroidGesture.Classes;
using Xunit;

namespace AndroidGesture.Tests
{
    public class SignInTests : AppTest
    {
        [Fact]
        public void EmptyUserNameOrPasswordIsRefusedWithItsToast()
        {
            SignIn("", "");
            Assert.Equal("أدخل إسم المستخدم", Device.Toasts.Last());
            // A password of one space counts as empty.
            SignIn("sales1", " ");
            Assert.Equal("أدخل كلمة المرور ", Device.Toasts.Last());
            Assert.IsType<Login>(Device.Current);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            SignIn("sales1", "9999");
            Assert.Equal("خطأ فى إسم المستخدم أو كلمة المرور", Device.Toasts.Last());
            Assert.IsType<Login>(Device.Current);
        }

        [Fact]
        public void SignInOpensHomeAndARestartStaysSignedIn()
        {
            SignIn();
            Assert.IsType<MainActivity>(Device.Current);
            Assert.Contains("Welcome Ahmed Sales", Device.Toasts);

            // Shutdown and Boot reuse DataDir, so the saved sign-in opens home directly with the
            // same three requests.
            Device.Shutdown();
            Device.Boot(AppDir, DataDir);
            Assert.IsType<MainActivity>(Device.Current);
            Assert.Equal("3", Device.Text("requests"));
        }

        [Fact]
        public void NotificationOpeningSignInWhileSignedInOpensItsRequest()
        {
            SignIn();
            // An intent with "from" but no docNo leaves home open and shows no server-error toast;
            // an intent with a docNo opens that request.
            Device.Run(() => Device.Current.StartActivity(new Intent(Device.Current, typeof(Login)).PutExtra("from", "fcm")));
            Assert.IsType<MainActivity>(Device.Current);
            Assert.DoesNotContain(Device.Toasts, t => t.StartsWith("حدث خطأ بالخادم"));

            Device.Run(() => Device.Current.StartActivity(new Intent(Device.Current, typeof(Login)).PutExtra("docNo", "101")));
            Assert.IsType<ConfirmDeliveryRequestDetails>(Device.Current);
            Assert.Equal("رقم الطلب : 101", Device.Text("lblInvoiceNo"));
        }

        [Fact]
        public void SignOutAsksClearsPrefsAndTellsTheBackOffice()
        {
            SignIn();
            OpenMenuEntry(8);
            // Answering No on the confirm dialog keeps the user signed in.
            Device.No();
            Assert.IsType<MainActivity>(Device.Current);

            OpenMenuEntry(8);
            Assert.Equal("هل تريد تسجيل الخروج؟", Device.Dialog.Message);
            Device.Yes();
            Assert.IsType<Login>(Device.Current);
            // Sign-out resets userId to 0 and userName to an empty string rather than removing
            // them, and clears the back-office token.
            Assert.Equal(0, LocalData.prefs.GetInt("userId", -1));
            Assert.Equal("", LocalData.prefs.GetString("userName", null));
            Assert.Null(Locked(db => db.Users[0].Token));
        }

        [Fact]
        public void BackOfficeErrorIsShownAsTheServerErrorToast()
        {
            SignIn();
            lock (BackOffice.Sync) BackOffice.Data.Users[0].Password = "changed";
            OpenMenuEntry(4);
            // The back office's own message follows the toast's fixed prefix after "**>".
            Assert.Contains("حدث خطأ بالخادم **>Wrong user name or password", Device.Toasts);
        }
    }
}
