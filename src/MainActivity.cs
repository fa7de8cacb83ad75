/*
 * Drives the home screen: on creation and on each resume it shows a loading overlay, fills three
 * statistics fields from InvoiceClient's sales-stats table, registers the Firebase token when none
 * is held, then hides the overlay. A side menu, two thirds of the screen wide, is toggled by the
 * header icon and by swipes and taps that DispatchTouchEvent feeds to a GestureDetector; choosing
 * an entry starts a report or delivery activity or logs out. MyFirebaseMessagingService turns
 * pushed messages into notifications that reopen this activity with a docNo extra, which OnCreate
 * forwards to ConfirmDeliveryRequestDetails.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using System;
using System.Threading.Tasks;
using Android.Widget;
using System.Data;
using AndroidGesture.Classes;
using System.Collections.Generic;
using Firebase.Iid;
using Util = Android.Util;
using AndroidGesture;
using static Android.Widget.RelativeLayout;
using static Android.Widget.LinearLayout;
using static Android.Views.View;
using Android.Net;
using Firebase.Messaging;
using Android.Support.V4.App;
using System.Collections;
using Android.Gms.Common;
using Android;
using Android.Graphics;
using Uri = Android.Net.Uri;
using System.Globalization;
using Newtonsoft.Json;
using Android.Content.PM;
using static Android.Widget.TextView;
using System.Security.Policy;
using Newtonsoft.Json.Linq;
using Com.Wang.Avi;

namespace AndroidGesture
{
    [Activity(Label = "Solravia SalesMen", MainLauncher = false, Icon = "@drawable/solraviaLogo")]
    public class MainActivity : Activity
    {
      
        /// <summary>
        /// Read from preferences in OnCreate; it is 0 when no user is stored.
        /// </summary>
        int userId;
        private GestureDetector gestureDetector;
        private GestureListener gestureListener;
        private ListView menuListView;
        private MenuListAdapterClass objAdapterMenu;
        private ImageView menuIconImageView;
        private int intDisplayWidth;
        /// <summary>
        /// Set true by SingleTap when a tap has just hidden the menu; the header icon's click
        /// handler toggles the menu only while this is false.
        /// </summary>
        private bool isSingleTapFired;
        TextView txtActionBarText;
        TextView txtPageName;
        TextView totalSales;
        TextView totalReturns;
        TextView netSales;
        TextView requests;
        TextView cash;
        TextView ConfirmedDeposit;
        TextView NotConfirmedDeposit;
        AVLoadingIndicatorView avi;
        FrameLayout loadingLayout;
        RelativeLayout otherLayout;
        /// <summary>
        /// True while the loading overlay is shown; OnBackPressed ignores Back during that time.
        /// </summary>
        bool isShowLoading;
        public override void OnBackPressed()
        {
            if (!isShowLoading)
            {
                base.OnBackPressed();
            }
        }
        /// <summary>
        /// Sets the flag before changing visibility, so Back is blocked as soon as the overlay
        /// appears; hiding uses Invisible, which keeps the overlay's layout space.
        /// </summary>
        void ShowLoading(bool isShowLoading)
        {
            this.isShowLoading = isShowLoading;
            if (isShowLoading)
            {
                loadingLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                loadingLayout.Visibility = ViewStates.Invisible;
            }
        }
        /// <summary>
        /// Walks the children of view, recursing only into children whose runtime type is exactly
        /// LinearLayout, RelativeLayout or ScrollView (subclasses and other containers count as
        /// leaves), and sets the clickable flag and both focusable flags on every leaf to the given
        /// value.
        /// </summary>
        void setContentClicable(ViewGroup view, bool Clickable)
        {
            var ChildCount = view.ChildCount;
            for (var index = 0; index < ChildCount; index++)
            {
                var v = view.GetChildAt(index);
                if (v.GetType() == typeof(LinearLayout) || v.GetType() == typeof(RelativeLayout) || v.GetType() == typeof(ScrollView))
                    setContentClicable((ViewGroup)v, Clickable);
                else
                {
                    v.Clickable = Clickable;
                    v.Focusable = Clickable;
                    v.FocusableInTouchMode = Clickable;
                }
            }
        }
        protected async override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.MainLayout);

            // Forcing en-US makes number and date formatting on this thread independent of the
            // device locale, for example in the ToString calls that fill the statistics fields.
            var cultureInfo = new CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
            totalSales = FindViewById<TextView>(Resource.Id.totalSales);
            totalReturns = FindViewById<TextView>(Resource.Id.totalReturns);
            netSales = FindViewById<TextView>(Resource.Id.netSales);
            requests = FindViewById<TextView>(Resource.Id.requests);
            cash = FindViewById<TextView>(Resource.Id.cash);
            ConfirmedDeposit = FindViewById<TextView>(Resource.Id.ConfirmedDeposit);
            NotConfirmedDeposit = FindViewById<TextView>(Resource.Id.NotConfirmedDeposit);

            avi = FindViewById<AVLoadingIndicatorView>(Resource.Id.avi);
            loadingLayout = FindViewById<FrameLayout>(Resource.Id.loadingLayout);
            otherLayout = FindViewById<RelativeLayout>(Resource.Id.otherLayout);

            // Missing preference entries fall back to 0 and empty strings; userName and password
            // are the fields declared at the end of the class and are sent with the server calls
            // below.
            userId = LocalData.prefs.GetInt("userId", 0);
            userName = LocalData.prefs.GetString("userName", "");
            password = LocalData.prefs.GetString("password", "");


            // One source of extras is the notification built in
            // MyFirebaseMessagingService.SendNotification, which puts docNo as a string; every
            // extra is turned into a string so docNo can be parsed whatever type it arrived as.
            if (Intent.Extras != null)
            {
                Bundle extras = Intent.Extras;

                ICollection<string> keys = extras.KeySet();
                Dictionary<string, string> extraValues = new Dictionary<string, string>();

                foreach (string keyValue in keys)
                {
                    var extraObject = extras.Get(keyValue);
                    extraValues.Add(keyValue, extraObject.ToString());
                }
                // int.Parse expects a docNo entry holding an integer; for example "42" opens the
                // delivery details for document 42, while "0" or a negative value leaves the user
                // on this screen.
                var docNo = int.Parse(extraValues["docNo"]);

                if (docNo > 0)
                {
                    // start new intent
                    var intent = new Intent(this, typeof(ConfirmDeliveryRequestDetails));
                    intent.PutExtra("docNo", docNo);
                    StartActivity(intent);
                }
            }

            // FnInitialization must run before TapEvent and FnBindMenu, because it assigns
            // menuIconImageView and menuListView, which those two use.
            CheckForGoogleServices();
            FnInitialization();
            TapEvent();
            FnBindMenu();

            var strUserName = LocalData.prefs.GetString("PersonName", "");
            Toast.MakeText(this, "Welcome " + strUserName, ToastLength.Short).Show();


            RunOnUiThread(() =>
            {
                ShowLoading(true);
            });

            // GetStatistics catches its own exceptions, so a failing server call does not skip the
            // ShowLoading(false) at the end of this method.
            await GetStatistics();

            try
            {
                // When UserClient.fbtoken is empty, OnTokenRefresh is called directly on a new
                // service object to read the current token into UserClient.fbtoken and
                // preferences, and the token is then sent to the server with the stored
                // credentials.
                if (String.IsNullOrEmpty(UserClient.fbtoken))
                {
                    var iid = new MyFirebaseIIDService();
                    iid.OnTokenRefresh();
                    UserClient.UpdateMobileToken(userName, password);
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show();
            }

            ShowLoading(false);
        }
        /// <summary>
        /// Runs after OnCreate and on every return to the foreground, reloading the statistics and
        /// rechecking the token each time.
        /// </summary>
        protected async override void OnResume()
        {
            base.OnResume();
            RunOnUiThread(() =>
            {
                ShowLoading(true);
            });

            await GetStatistics();

            try
            {

                if (String.IsNullOrEmpty(UserClient.fbtoken))
                {
                    var iid = new MyFirebaseIIDService();
                    iid.OnTokenRefresh();
                    UserClient.UpdateMobileToken(userName, password);
                }

            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show();
            }

            ShowLoading(false);
        }

        /// <summary>
        /// Reads only the first row of the returned table, copying its newOppts, cashBox and
        /// PaidSales columns as text into requests, cash and ConfirmedDeposit; a null or empty
        /// table leaves the fields as they were, and any exception becomes a toast instead of
        /// reaching the caller.
        /// </summary>
        private async Task GetStatistics()
        {
            try
            {
                DataTable res = await InvoiceClient.GetSalesStatsBySalesPersonAsync(userName, password);
                if (res != null)
                {
                    if (res.Rows.Count > 0)
                    {
                        requests.Text = res.Rows[0]["newOppts"].ToString();
                        cash.Text = res.Rows[0]["cashBox"].ToString();
                        ConfirmedDeposit.Text = res.Rows[0]["PaidSales"].ToString();
                    }
                }
              
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show();
            }
        }
        /// <summary>
        /// When the flag is true, because SingleTap has just hidden the menu, this handler does
        /// nothing and the menu stays closed.
        /// </summary>
        private void TapEvent()
        {
            menuIconImageView.Click += delegate {
                if (isSingleTapFired == false)
                {
                    FnToggleMenu();
                    this.isSingleTapFired = false;
                }
            };
        }

        private void FnInitialization()
        {
            this.gestureListener = new GestureListener();
            gestureListener.LeftEvent += GestureLeft;
            gestureListener.RightEvent += GestureRight;
            gestureListener.SingleTapEvent += SingleTap;
            gestureDetector = new GestureDetector(this, gestureListener);
            this.menuListView = FindViewById<ListView>(Resource.Id.lvMenuMain);
            this.menuIconImageView = FindViewById<ImageView>(Resource.Id.imgVwMain);
            this.txtActionBarText = FindViewById<TextView>(Resource.Id.txtVwHeader);
            this.txtPageName = FindViewById<TextView>(Resource.Id.textView3);

            Display display = this.WindowManager.DefaultDisplay;

            Android.Graphics.Point size = new Android.Graphics.Point();
            display.GetSize(size);

            // Example: a 1080-pixel-wide display gives 1080 - 1080/3 = 720 pixels for the menu;
            // integer division drops remainders, so 1000 gives 1000 - 333 = 667.
            this.intDisplayWidth = size.X;

            //To set menu width to 2/3 of the screen width
            this.intDisplayWidth = this.intDisplayWidth - (this.intDisplayWidth / 3);

            // The parameters are changed and assigned back to the list, then the using block
            // disposes the managed wrapper, which releases only its reference to the Java object.
            using (RelativeLayout.LayoutParams layoutParms = (RelativeLayout.LayoutParams)this.menuListView.LayoutParameters)
            {
                layoutParms.Width = intDisplayWidth;
                layoutParms.Height = RelativeLayout.LayoutParams.MatchParent;
                this.menuListView.LayoutParameters = layoutParms;
            }
        }

        private void FnBindMenu()
        {
            // VersionCode is read from the installed package; for example version code 12 becomes
            // the entry text "Version: 12".
            int version = Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionCode;
            string[] mnuTextArray = { " تسجيل الخروج ", string.Format("Version: {0}", version.ToString()),  " تقرير المبيعات المورده  "
                                     , " تقرير المبيعات الغير مورده  ", " تقرير المخزون  ", " خدمة التركيب مع البيع ", " طلبات التركيب "
                                     , " طلبات التوصيل المؤجلة ", " طلبات التوصيل الجديدة " };

            // Reversing moves the last-written entry to index 0 and the first-written one to index
            // 8; the image array is left in order, so its single bell drawable sits at index 8
            // beside that first-written text.
            Array.Reverse(mnuTextArray);
            int[] mnuImageArray = { Resource.Drawable.arrow, Resource.Drawable.arrow, Resource.Drawable.arrow, Resource.Drawable.arrow
                                     , Resource.Drawable.arrow, Resource.Drawable.arrow, Resource.Drawable.arrow, Resource.Drawable.arrow,Resource.Drawable.bell };
            // Detaches the handler from any previous adapter before replacing it, so an older
            // adapter cannot keep invoking FnMenuSelected.
            if (objAdapterMenu != null)
            {
                objAdapterMenu.actionMenuSelected -= FnMenuSelected;
                objAdapterMenu = null;
            }
            objAdapterMenu = new MenuListAdapterClass(this, mnuTextArray, mnuImageArray);
            objAdapterMenu.actionMenuSelected += FnMenuSelected;
            this.menuListView.Adapter = objAdapterMenu;
        }

        /// <summary>
        /// Hides the menu, then matches the entry text against fixed strings; the menu texts carry
        /// leading and trailing spaces, which Trim removes before the exact comparison. The version
        /// entry matches no branch, so choosing it only hides the menu.
        /// </summary>
        private void FnMenuSelected(string strMenuText)
        {
            try
            {
                menuListView.Visibility = ViewStates.Gone;

                if (strMenuText.Trim().Equals("خدمة التركيب مع البيع"))
                {
                    Intent _intent = new Intent(this, typeof(AllInvoicesForInstall));
                    StartActivity(_intent);
                }
                 else if (strMenuText.Trim().Equals("طلبات التركيب"))
                {
                    Intent _intent = new Intent(this, typeof(SetupDeliveryRequest));
                    StartActivity(_intent);
                }
                else if (strMenuText.Trim().Equals("طلبات التوصيل الجديدة"))
                {
                    Intent _intent = new Intent(this, typeof(ConfirmedDeliveryRequest));
                    StartActivity(_intent);
                }
                else if (strMenuText.Trim().Equals("طلبات التوصيل المؤجلة"))
                {
                    Intent _intent = new Intent(this, typeof(PostponedDeliveryRequest));
                    StartActivity(_intent);
                }
                else if (strMenuText.Trim().Equals("تقرير المخزون"))
                {
                    Intent _intent = new Intent(this, typeof(InventoryReport));
                    StartActivity(_intent);
                }
                else if (strMenuText.Trim().Equals("تقرير المبيعات الغير مورده"))
                {
                    // Both sales-report entries open NotPaidInvoicesReport; the isPayed extra
                    // "False" or "True" selects which list it loads, and that activity treats any
                    // value other than "True" as the unpaid case.
                    Intent _intent = new Intent(this, typeof(NotPaidInvoicesReport));
                    _intent.PutExtra("isPayed", "False");
                    StartActivity(_intent);
                }
                else if (strMenuText.Trim().Equals("تقرير المبيعات المورده"))
                {
                    Intent _intent = new Intent(this, typeof(NotPaidInvoicesReport));
                    _intent.PutExtra("isPayed", "True");
                    StartActivity(_intent);
                }
                else if (strMenuText.Trim().Equals("تسجيل الخروج"))
                {

                    // Logout asks for confirmation first; only the positive button calls LogOut,
                    // and the neutral button just closes the dialog.
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("تأكيد");
                    alert.SetMessage("هل تريد تسجيل الخروج؟");
                    alert.SetPositiveButton("نعم", (cc, ev) =>
                    {
                        LogOut();
                    });
                    alert.SetNeutralButton("لا", (cc, ev) =>
                    {

                    });
                    alert.Show();
                }


            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "حدث خطأ بالخادم " + ex.Message, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Copies the credentials before blanking them, because Signout is sent the values that
        /// were stored; the preferences are reset to 0 and empty strings and the Login screen is
        /// started.
        /// </summary>
        public void LogOut()
        {
            string userName = LocalData.prefs.GetString("userName", "");
            string password = LocalData.prefs.GetString("password", "");

            var prefEdit = LocalData.prefs.Edit();
            prefEdit.PutInt("userId", 0);
            prefEdit.PutString("userName", "");
            prefEdit.PutString("PersonName", "");
            prefEdit.PutString("password", "");
            prefEdit.Apply();
            UserClient.Signout(userName, password);
            Intent _intent = new Intent(this, typeof(Login));
            StartActivity(_intent);
        }
        /// <summary>
        /// IsShown decides the direction: hiding slides the list from x 0 to minus its measured
        /// width over 300 ms, while showing makes it visible, focuses it and slides it in from
        /// minus that width to 0.
        /// </summary>
        private void FnToggleMenu()
        {
            System.Console.WriteLine(this.menuListView.IsShown);
            // for hide
            if (this.menuListView.IsShown)
            {
                var animation = new Android.Views.Animations.TranslateAnimation(0, -this.menuListView.MeasuredWidth, 0, 0);
                this.menuListView.Animation = animation;
                this.menuListView.Animation.Duration = 300;
                this.menuListView.Visibility = ViewStates.Gone;
            }
            else //for show
            {
                this.menuListView.Visibility = ViewStates.Visible;
                this.menuListView.RequestFocus();
                var animation = new Android.Views.Animations.TranslateAnimation(-this.menuListView.MeasuredWidth, 0, 0, 0);
                this.menuListView.Animation = animation;
                this.menuListView.Animation.Duration = 300;
            }
        }
        /// <summary>
        /// On LeftEvent, opens the menu if it is closed and clears isSingleTapFired so the next
        /// header-icon click toggles again.
        /// </summary>
        private void GestureLeft()
        {
            if (!this.menuListView.IsShown)// if menu is not shown. Show it.
            {
                FnToggleMenu();
            }
            this.isSingleTapFired = false;
        }

        /// <summary>
        /// On RightEvent, closes an open menu and likewise clears isSingleTapFired.
        /// </summary>
        private void GestureRight()
        {

            if (this.menuListView.IsShown)// if menu is shown then hide it.
            {
                FnToggleMenu();
            }
            this.isSingleTapFired = false;
        }

        /// <summary>
        /// A tap closes an open menu and records that in isSingleTapFired; a tap with the menu
        /// closed clears the flag.
        /// </summary>
        private void SingleTap()
        {
            if (this.menuListView.IsShown)// if menu is shown then hide it.
            {
                FnToggleMenu();
                this.isSingleTapFired = true;
            }
            else
            {
                this.isSingleTapFired = false;
            }

        }
        /// <summary>
        /// Every touch goes to gestureDetector before normal dispatch, so swipes and taps are seen
        /// even when a child view such as the list handles the event; the return value comes from
        /// base dispatch alone.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            this.gestureDetector.OnTouchEvent(ev);

            return base.DispatchTouchEvent(ev);
        }
        /// <summary>
        /// User-resolvable errors show the platform's message for the result code and other
        /// failures a fixed text; both return false, and only Success returns true.
        /// </summary>
        private bool CheckForGoogleServices()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Toast.MakeText(this, GoogleApiAvailability.Instance.GetErrorString(resultCode), ToastLength.Long).Show();
                }
                else
                {
                    Toast.MakeText(this, "This device does not support Google Play Services", ToastLength.Long).Show();
                }
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Filled from preferences in OnCreate and sent as credentials with the statistics and
        /// token calls.
        /// </summary>
        private string userName = "";
        private string password = "";

    }

    /// <summary>
    /// Holds one menu row's text and image views; initialize attaches a click handler that calls
    /// viewClicked directly, so viewClicked must be set before the row can be clicked.
    /// </summary>
    class MenuListViewHolderClass : Java.Lang.Object
    {

        internal TextView txtMnuText;
        internal ImageView ivMenuImg;
        internal System.Action viewClicked { get; set; }
        public void initialize(View view)
        {
            view.Click += delegate { this.viewClicked(); };
        }
    }

    /// <summary>
    /// Registered for the instance-ID event; OnTokenRefresh copies the current Firebase token into
    /// the static UserClient.fbtoken and the fbtoken preference, the same path MainActivity
    /// triggers by hand when no token is held.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "MyFirebaseIIDService";
        public override void OnTokenRefresh()
        {
            UserClient.fbtoken = FirebaseInstanceId.Instance.Token;
            var prefsEditor = LocalData.prefs.Edit();
            prefsEditor.PutString("fbtoken", UserClient.fbtoken);
            prefsEditor.Apply();
            Util.Log.Debug(TAG, "Refreshed token: " + UserClient.fbtoken);
        }

        void SendRegistrationToServer(string token)
        {
        }
    }

    /// <summary>
    /// Registered for Firebase messaging events; each received message goes to SendNotification,
    /// which expects a notification payload and a docNo data entry.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            string body = message.GetNotification().Body;
            SendNotification(message);
        }

        void SendNotification(RemoteMessage messageBody)
        {
            try
            {
                // ClearTop brings an existing MainActivity to the top, and the docNo string from
                // the message data reaches OnCreate as an extra.
                Intent intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.PutExtra("docNo", messageBody.Data["docNo"]);
                // Request code 0 with UpdateCurrent makes later notifications reuse the same
                // pending intent with refreshed extras, and OneShot lets it be used once.
                PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

                // Channels exist only from Android 8.0 (API 26); creating a channel again with the
                // same id and values has no effect, so repeating this for each message changes
                // nothing.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var notificationChannel = new Android.App.NotificationChannel("my_notification_channel", "FCM Notifications", Android.App.NotificationImportance.High)
                    {
                        Description = "Firebase Cloud Messages appear in this channel"
                    };

                    var notificationManager = (Android.App.NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
                    notificationManager.CreateNotificationChannel(notificationChannel);
                }

                // The builder uses the channel id created above; the vibrate pattern waits 500 ms
                // and then vibrates for 500 ms.
                var notificationBuilder = new NotificationCompat.Builder(this, "my_notification_channel")
                    .SetSmallIcon(Resource.Drawable.notify_panel_notification_icon_bg)
                    .SetContentTitle(messageBody.GetNotification().Title)
                    .SetContentText(messageBody.GetNotification().Body)
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent)
                    .SetVibrate(new long[] { 500, 500 });
                // Notification id 0 is fixed, so each new notification replaces the one still
                // shown.
                NotificationManagerCompat.From(this).Notify(0, notificationBuilder.Build());
            }
            catch (Exception ex)
            {
                // The toast is posted to the main looper because the messaging service's callback
                // does not run on the UI thread.
                new Handler(Looper.MainLooper).Post(() => Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show());

            }
        }
    }

}
