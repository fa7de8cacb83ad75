/*
 * Lists records fetched from a service for the stored user, filtered by an optional phone and
 * date, and opens a detail screen for a tapped record. Startup, the search button and the all
 * button set the shared filter fields strPhone and dtDate, and pull-to-refresh reuses them. Each
 * path shows the loading layer and runs GetData on a background task. Back on the UI thread, it
 * rebuilds the ReportsAdapter from tableItems and toasts retMsg. GetData only writes those two
 * fields, so the UI reads them after the task finishes.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidGesture.Classes;
using Com.Wang.Avi;

namespace AndroidGesture
{
    [Activity(Label = "SetupDeliveryRequest")]
    public class SetupDeliveryRequest : Activity
    {
        private ListView listViewDR;
        private ImageView menuIconImageView;
        private EditText txtPhone, txtDate;
        private Button btnSearch, btnAll;
        private AVLoadingIndicatorView avi;
        private Android.Support.V4.Widget.SwipeRefreshLayout swipeRefreshLayout;
        private FrameLayout loadingLayout;
        private RelativeLayout otherLayout;
        /// <summary>
        /// True while the loading layer is shown; back presses are ignored then.
        /// </summary>
        bool isShowLoading;
        /// <summary>
        /// Error text from the last GetData; it is null after a run without an exception.
        /// </summary>
        string retMsg;
        System.Collections.Generic.List<Classes.TableReport> tableItems;
        int userId = Classes.LocalData.prefs.GetInt("userId", 0);
        string strPhone;
        /// <summary>
        /// Null means no date filter; it is set from txtDate or cleared by the all button.
        /// </summary>
        DateTime? dtDate;
        public override void OnBackPressed()
        {
            if (!isShowLoading)
                base.OnBackPressed();
        }

        private void ShowLoading(bool isShowLoading)
        {
            this.isShowLoading = isShowLoading;
            if (isShowLoading)
            {
                loadingLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                // Invisible keeps the layer's space in the layout instead of removing it.
                loadingLayout.Visibility = ViewStates.Invisible;
            }
        }

        private void setContentClicable(ViewGroup view, bool Clickable)
        {
            int cnt = view.ChildCount;
            for (int v = 0; v < cnt; v++)
            {
                View viewChild = view.GetChildAt(v);
                // Only exact LinearLayout, RelativeLayout and ScrollView types are descended into;
                // any other view, including other ViewGroups or subclasses of these, is switched
                // as a single leaf.
                if (viewChild.GetType() == typeof(LinearLayout) || viewChild.GetType() == typeof(RelativeLayout) || viewChild.GetType() == typeof(ScrollView))
                {
                    setContentClicable((ViewGroup)viewChild, Clickable);
                }
                else
                {
                    viewChild.Clickable = Clickable;
                    viewChild.Focusable = Clickable;
                    viewChild.FocusableInTouchMode = Clickable;
                }
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.SetupDeliveryRequest);

            // Forcing en-US on the UI thread makes ToShortDateString write month/day/year and the
            // later TryParse read the same order back.
            CultureInfo culture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            avi = FindViewById<AVLoadingIndicatorView>(Resource.Id.avi);

            swipeRefreshLayout = FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);

            loadingLayout = FindViewById<FrameLayout>(Resource.Id.loadingLayout);
            otherLayout = FindViewById<RelativeLayout>(Resource.Id.otherLayout);

            listViewDR = FindViewById<ListView>(Resource.Id.listViewDR);
            menuIconImageView = FindViewById<ImageView>(Resource.Id.menu_btn);
            txtPhone = FindViewById<EditText>(Resource.Id.txtPhone);
            txtDate = FindViewById<EditText>(Resource.Id.txtDate);
            btnSearch = FindViewById<Button>(Resource.Id.btnSearch);
            btnAll = FindViewById<Button>(Resource.Id.btnAll);

            menuIconImageView.Click += MenuIconImageView_Click;
            listViewDR.ItemClick += ListViewDR_ItemClick;

            btnSearch.Click += BtnSearch_Click;
            btnAll.Click += BtnAll_Click;

            // The list starts empty until the first fetch completes.
            listViewDR.Adapter = null;

            
            txtPhone.Text = string.Empty;
            txtDate.Text = DateTime.Now.Date.ToShortDateString();

            // Same filter setup as BtnSearch_Click: an empty phone is kept as an empty string, and
            // a date that is empty or fails to parse becomes null.
            strPhone = txtPhone.Text.Trim();
            var dt = DateTime.Now.Date;
            bool b = false;
            if (!string.IsNullOrEmpty(txtDate.Text.Trim()))

                b = DateTime.TryParse(txtDate.Text.Trim(), out dt);

            dtDate = b ? dt : (DateTime?)null;
            RunOnUiThread(() => ShowLoading(true));
            // GetData runs off the UI thread; the continuation runs whether or not the task
            // faulted, and views are touched only inside RunOnUiThread.
            System.Threading.Tasks.Task.Run(() => GetData()).ContinueWith((result) =>
            {
                RunOnUiThread(() =>
                {

                    // If GetData threw before creating the list, tableItems keeps its earlier
                    // value, so the previous rows stay and only the error toast appears.
                    if (tableItems != null)
                    {
                        var adapter = new ReportsAdapter(this, tableItems);
                        if (adapter != null)
                            listViewDR.Adapter = adapter;
                    }

                    if (!string.IsNullOrEmpty(retMsg))
                        Toast.MakeText(this, retMsg, ToastLength.Short).Show();

                    ShowLoading(false);
                });
            });


            if (swipeRefreshLayout != null)
            {
                // A pull repeats the last search with the stored strPhone and dtDate, not the
                // current text boxes.
                swipeRefreshLayout.Refresh += (sender, e) =>
                {
                    RunOnUiThread(() => ShowLoading(true));
                    System.Threading.Tasks.Task.Run(() => GetData()).ContinueWith((result) =>
                    {
                        RunOnUiThread(() =>
                        {

                            if (tableItems != null)
                            {
                                var adapter = new ReportsAdapter(this, tableItems);
                                if (adapter != null)
                                    listViewDR.Adapter = adapter;
                            }

                            if (!string.IsNullOrEmpty(retMsg))
                                Toast.MakeText(this, retMsg, ToastLength.Short).Show();

                            ShowLoading(false);
                            // Clearing Refreshing stops the swipe spinner, which otherwise keeps
                            // turning.
                            swipeRefreshLayout.Refreshing = false;

                        });
                    });
                };
            }
        }

        private void BtnAll_Click(object sender, EventArgs e)
        {
            // Both boxes are cleared and both filters set to null, so the service is called with
            // no phone and no date.
            txtPhone.Text = txtDate.Text = string.Empty;

            strPhone = null;
            dtDate = null;

            RunOnUiThread(() => ShowLoading(true));
            System.Threading.Tasks.Task.Run(() => GetData()).ContinueWith((result) =>
            {
                RunOnUiThread(() =>
                {

                    if (tableItems != null)
                    {
                        var adapter = new ReportsAdapter(this, tableItems);
                        if (adapter != null)
                            listViewDR.Adapter = adapter;
                    }

                    if (!string.IsNullOrEmpty(retMsg))
                        Toast.MakeText(this, retMsg, ToastLength.Short).Show();

                    ShowLoading(false);
                });
            });
        }

        private void BtnSearch_Click(object sender, EventArgs e)
        {
            // Example: with the box holding today's short date, dtDate becomes that date; with
            // "abc", TryParse fails and dtDate is null, so no date filter is sent.
            strPhone = txtPhone.Text.Trim();
            var dt = DateTime.Now.Date;
            bool b = false;
            if (!string.IsNullOrEmpty(txtDate.Text.Trim()))

                b = DateTime.TryParse(txtDate.Text.Trim(), out dt);

            dtDate = b? dt: (DateTime?)null;
            RunOnUiThread(() => ShowLoading(true));
            System.Threading.Tasks.Task.Run(() => GetData()).ContinueWith((result) =>
            {
                RunOnUiThread(() =>
                {

                    if (tableItems != null)
                    {
                        var adapter = new ReportsAdapter(this, tableItems);
                        if (adapter != null)
                            listViewDR.Adapter = adapter;
                    }

                    if (!string.IsNullOrEmpty(retMsg))
                        Toast.MakeText(this, retMsg, ToastLength.Short).Show();

                    ShowLoading(false);
                });
            });
        }

        void ListViewDR_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Document numbers have the form label, colon, id, so the text after the last colon is
            // parsed: a value ending ":  42" gives 42, and non-numeric text gives 0, which opens
            // nothing.
            var docno = ((ReportsAdapter)listViewDR.Adapter)[e.Position].docNo.Split(':').Last().Trim().ToInt();

            if (docno != 0)
            {

                Intent intent = new Intent(this, typeof(ConfirmDeliveryRequestDetails));
                // The detail screen receives the id as an int extra under docNo, plus src set to
                // "i".
                intent.PutExtra("docNo", docno);
                intent.PutExtra("src", "i");
                this.StartActivity(intent);
            }

        }

        void GetData()
        {
            retMsg = null;
            try
            {
                // Credentials come from the shared preferences, with empty strings when none are
                // stored.
                var userName = Classes.LocalData.prefs.GetString("userName", "");
                var password = Classes.LocalData.prefs.GetString("password", "");

                var dtData = LeadClient.GetBySalesPersonServices(userName, password, strPhone, dtDate);

                // A fresh list replaces the old one even when no rows come back, so an empty
                // result clears the screen.
                tableItems = new System.Collections.Generic.List<Classes.TableReport>();
                if (dtData != null && dtData.Rows.Count > 0)
                {

                    // Sorting the DefaultView and copying it with ToTable puts the newest
                    // UpdateDate first in the rows iterated below.
                    dtData.DefaultView.Sort = "UpdateDate DESC";
                    dtData = dtData.DefaultView.ToTable();
                    foreach (DataRow item in dtData.Rows)
                    {
                            // A column whose text is "False" is shown as empty; only UpdateDate is
                            // checked for a database null.
                            string customerName = item["Customer"].ToString() != "False" ? item["Customer"].ToString() : string.Empty;
                            string updateDate = !item.IsNull("UpdateDate") ? item["UpdateDate"].ToString() : string.Empty;
                            string phone = item["Phone"].ToString() != "False" ? item["Phone"].ToString() : string.Empty;
                            string mobile = item["Mobile"].ToString() != "False" ? item["Mobile"].ToString() : string.Empty;
                            string country = item["Country"].ToString() != "False" ? item["Country"].ToString() : string.Empty;
                            string city = item["City"].ToString() != "False" ? item["City"].ToString() : string.Empty;
                            string street1 = item["Street"].ToString() != "False" ? item["Street"].ToString() : string.Empty;
                            string street2 = item["Street2"].ToString() != "False" ? item["Street2"].ToString() : string.Empty;
                            string product = item["Product"].ToString() != "False" ? item["Product"].ToString() : string.Empty;
                            // Constructor slots do not match their contents: the date parameter
                            // carries customer and product, the amount parameter carries the
                            // update date, and accountOrItem carries phone and mobile.
                            tableItems.Add(new Classes.TableReport(
                                "  الطلب  :  " + item["id"].ToString(), // document no
                                " العميل  :  " + customerName + " - " + product, //customer_name
                                " التاريخ  :  " + updateDate, //date
                                " هاتف العميل : " + phone + " - " + mobile));
                            // The address is set on the row just added and joins its four parts
                            // with spaces, so empty parts leave extra spaces.
                            tableItems.Last().extra1 = " العنوان : "+ country +" "+ city + " " + street1 + " " + street2;

                    }
                }
            }
            catch (Exception ex)
            {
                // The message is a fixed prefix followed by the exception text; rows added before
                // the failure stay in tableItems and are shown.
                retMsg = "حدث خطأ بالخادم **>" + ex.Message;
            }
        }

        private void MenuIconImageView_Click(object sender, EventArgs e)
        {
            // The menu icon closes this screen.
            Finish();
        }
    }
}
