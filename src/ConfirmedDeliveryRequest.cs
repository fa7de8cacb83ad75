/*
 * Shows a list of delivery requests for the signed-in user, fetched from the server with an
 * optional phone filter and an optional date filter. The same load cycle is started by OnCreate,
 * pull-to-refresh, the search button and the show-all button: show the loading overlay, run
 * GetData on a background task, then on the UI thread bind the resulting rows to the list and
 * toast any error text. GetData reads the strPhone, dtDate and DeliveryStatus filters and writes
 * tableItems and retMsg, which the UI continuation then reads. Tapping a row opens
 * ConfirmDeliveryRequestDetails for that row's document number.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Data;

using Android.App;
using Android.Content;
using Android.Views;
using Android.OS;
using Android.Util;

using Android.Support.V4.Widget;
using Android.Widget;
using AndroidGesture.Classes;
using Com.Wang.Avi;
using System.Globalization;
using System.Threading;

namespace AndroidGesture
{
    [Activity(Label = "ConfirmedDeliveryRequest")]
    public class ConfirmedDeliveryRequest : Activity
    {
        ListView listViewDR;
        ImageView menuIconImageView;
        EditText txtPhone, txtDate;
        Button btnSearch, btnAll;
        AVLoadingIndicatorView avi;
        SwipeRefreshLayout swipeRefreshLayout;
        FrameLayout loadingLayout;
        RelativeLayout otherLayout;

        /// <summary>
        /// Set while a load is running; OnBackPressed reads it so the screen cannot be left
        /// mid-load.
        /// </summary>
        bool isShowLoading = false;

        int userId = LocalData.prefs.GetInt("userId", 0);
        /// <summary>
        /// Error text from the last GetData call; it is reset to null at the start of each call, so
        /// a toast appears only when that call failed.
        /// </summary>
        string retMsg;
        /// <summary>
        /// Rows built by GetData. The list is replaced only after the server call returns, so if
        /// the call throws, the previous rows are bound again.
        /// </summary>
        System.Collections.Generic.List<TableReport> tableItems;
        /// <summary>
        /// Filter values captured when a load is started; null or empty means that filter is not
        /// applied.
        /// </summary>
        string strPhone;
        DateTime? dtDate;

        /// <summary>
        /// Status value passed to the server query; a subclass can override it to reuse this screen
        /// for requests in another status.
        /// </summary>
        protected virtual int DeliveryStatus
        {
            get { return 2; }
        }

        public override void OnBackPressed()
        {
            // Back presses are swallowed while the overlay is shown.
            if (!isShowLoading)
            {
                base.OnBackPressed();
            }
        }
        /// <summary>
        /// Records the loading flag and toggles the overlay. Invisible keeps the overlay's layout
        /// space, unlike Gone.
        /// </summary>
        private void ShowLoading(bool isShowLoading)
        {
            this.isShowLoading = isShowLoading;

            if (isShowLoading)
            {
                loadingLayout.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                loadingLayout.Visibility = Android.Views.ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Walks a view tree and sets clickability and focusability on every leaf.
        /// </summary>
        private void setContentClicable(ViewGroup view, bool Clickable)
        {
            for (int i = 0, c = view.ChildCount; i < c; i++)
            {
                View mView = view.GetChildAt(i);

                //Check if it is a ViewGroup => call recessively the same function ||else
                if (mView.GetType() == typeof(LinearLayout) || mView.GetType() == typeof(RelativeLayout) || mView.GetType() == typeof(ScrollView))
                {
                    // Only children whose exact type is LinearLayout, RelativeLayout or ScrollView
                    // are descended into, because GetType is compared rather than using 'is'.
                    // Subclasses of these and any other ViewGroup get the flags on themselves
                    // instead.
                    setContentClicable((ViewGroup)mView, Clickable);
                }
                else
                {
                    mView.Clickable = Clickable;
                    mView.Focusable = Clickable;
                    mView.FocusableInTouchMode = Clickable;
                }
            }
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.ReportsRequest);

            // The en-US culture makes ToShortDateString below produce month/day/year text, and
            // DateTime.TryParse later reads the same culture, so the default date round-trips.
            CultureInfo ci = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            avi = FindViewById<AVLoadingIndicatorView>(Resource.Id.avi);

            swipeRefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            loadingLayout = FindViewById<FrameLayout>(Resource.Id.loadingLayout);
            otherLayout = FindViewById<RelativeLayout>(Resource.Id.otherLayout);
            listViewDR = FindViewById<ListView>(Resource.Id.listViewDR);

            menuIconImageView = FindViewById<ImageView>(Resource.Id.menuIconImageView);
            menuIconImageView.Click += MenuIconImageView_Click;

            listViewDR.ItemClick += ListViewDR_ItemClick;

            txtPhone = FindViewById<EditText>(Resource.Id.txtPhone);
            txtDate = FindViewById<EditText>(Resource.Id.txtDate);

            btnSearch = FindViewById<Button>(Resource.Id.btnSearch);
            btnSearch.Click += BtnSearch_Click;

            btnAll = FindViewById<Button>(Resource.Id.btnAll);
            btnAll.Click += BtnAll_Click;

            listViewDR.Adapter = null;
            txtPhone.Text = string.Empty;
            // The date box starts at today, so the first load is filtered to today's requests.
            txtDate.Text = DateTime.Now.Date.ToShortDateString();

            strPhone = txtPhone.Text.Trim();
            DateTime tryDate = DateTime.Now.Date;
            bool success = false;
            // A blank date box, or text that TryParse rejects, leaves success false, so dtDate
            // becomes null and no date filter is sent.
            if (!string.IsNullOrEmpty(txtDate.Text.Trim()))
            {
                success = DateTime.TryParse(txtDate.Text.Trim(), out tryDate);
            }
            dtDate = success ? tryDate : (DateTime?)null;

            RunOnUiThread(() =>
            {
                ShowLoading(true);
            });

            // GetData makes a blocking server call, so it runs on the thread pool, away from the
            // UI thread.
            Task.Run(() =>
            {
                this.GetData();
            }).ContinueWith((result) =>
            {

                // ContinueWith runs on a pool thread, so all view updates are marshalled back with
                // RunOnUiThread.
                RunOnUiThread(() =>
                {

                    // tableItems is still null only if no GetData call has yet got past the server
                    // request.
                    if (tableItems != null)
                    {
                        ReportsAdapter adapter = new AndroidGesture.Classes.ReportsAdapter(this, tableItems);
                        if (adapter != null)
                        {
                            listViewDR.Adapter = adapter;

                        }
                    }

                    if (!string.IsNullOrEmpty(retMsg))
                    {
                        Toast.MakeText(this, retMsg, ToastLength.Short).Show();
                    }

                    // The overlay is hidden on both success and failure, which re-enables the back
                    // button.
                    ShowLoading(false);
                });

            });


            if (swipeRefreshLayout != null)
            {
                // A refresh reuses the filters already stored in strPhone and dtDate; it does not
                // re-read the text boxes.
                swipeRefreshLayout.Refresh += (sender, e) =>
                {
                    RunOnUiThread(() =>
                    {
                        ShowLoading(true);
                    });

                    Task.Run(() =>
                    {
                        this.GetData();
                    }).ContinueWith((result) =>
                    {

                        RunOnUiThread(() =>
                        {

                            if (tableItems != null)
                            {
                                ReportsAdapter adapter = new AndroidGesture.Classes.ReportsAdapter(this, tableItems);
                                if (adapter != null)
                                {
                                    listViewDR.Adapter = adapter;

                                }
                            }

                            if (!string.IsNullOrEmpty(retMsg))
                            {
                                Toast.MakeText(this, retMsg, ToastLength.Short).Show();
                            }

                            ShowLoading(false);

                            // Stops the SwipeRefreshLayout spinner once the list has been rebound.
                            swipeRefreshLayout.Refreshing = false;
                        });

                    });
                };
            }
        }

        private void BtnAll_Click(object sender, EventArgs e)
        {
            // Clears both boxes and both filters, so GetData sends null for phone and date.
            txtPhone.Text = txtDate.Text = string.Empty;
            strPhone = null;
            dtDate = null;

            RunOnUiThread(() =>
            {
                ShowLoading(true);
            });

            Task.Run(() =>
            {
                this.GetData();
            }).ContinueWith((result) =>
            {

                RunOnUiThread(() =>
                {

                    if (tableItems != null)
                    {
                        ReportsAdapter adapter = new AndroidGesture.Classes.ReportsAdapter(this, tableItems);
                        if (adapter != null)
                        {
                            listViewDR.Adapter = adapter;

                        }
                    }

                    if (!string.IsNullOrEmpty(retMsg))
                    {
                        Toast.MakeText(this, retMsg, ToastLength.Short).Show();
                    }

                    ShowLoading(false);
                });

            });
        }

        private void BtnSearch_Click(object sender, EventArgs e)
        {
            // The boxes are read again on each search, so edits take effect only when Search is
            // pressed.
            strPhone = txtPhone.Text.Trim();
            DateTime tryDate = DateTime.Now.Date;
            bool success = false;
            if(!string.IsNullOrEmpty(txtDate.Text.Trim()))
            {
                success = DateTime.TryParse(txtDate.Text.Trim(), out tryDate);
            }
            dtDate = success ? tryDate : (DateTime?)null;

            RunOnUiThread(() =>
            {
                ShowLoading(true);
            });

            Task.Run(() =>
            {
                this.GetData();
            }).ContinueWith((result) =>
            {

                RunOnUiThread(() =>
                {

                    if (tableItems != null)
                    {
                        ReportsAdapter adapter = new AndroidGesture.Classes.ReportsAdapter(this, tableItems);
                        if (adapter != null)
                        {
                            listViewDR.Adapter = adapter;

                        }
                    }

                    if (!string.IsNullOrEmpty(retMsg))
                    {
                        Toast.MakeText(this, retMsg, ToastLength.Short).Show();
                    }

                    ShowLoading(false);
                });

            });
        }

        private void ListViewDR_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The row's docNo text has a label before a colon. Splitting on ':' and taking the
            // last trimmed part isolates the number, e.g. "  label  :  42" gives "42" and then 42.
            // Only a nonzero result opens the details screen.
            int docNo = Ext.ToInt(((ReportsAdapter)listViewDR.Adapter)[e.Position].docNo.Split(':').Last().Trim());
            if (docNo != 0)
            {
                Intent intent = new Intent(this, typeof(ConfirmDeliveryRequestDetails));
                intent.PutExtra("docNo", docNo);
                // The "src" extra is passed to the details screen together with the document
                // number.
                intent.PutExtra("src", "s");
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Fetches requests matching the current filters and DeliveryStatus and turns each row into
        /// a display item. Failures are caught and reported through retMsg rather than thrown.
        /// </summary>
        private void GetData()
        {
            retMsg = null;
            try
            {
                string userLogin = LocalData.prefs.GetString("userName", "");
                string password = LocalData.prefs.GetString("password", "");

                // Credentials come from the stored preferences; empty strings are sent if none are
                // saved.
                DataTable dtBySales = LeadClient.GetBySalesPerson(userLogin, password, strPhone, dtDate, DeliveryStatus);

                // A fresh list is made only after the call succeeds, so an empty or null table
                // yields an empty list and a cleared ListView.
                tableItems = new System.Collections.Generic.List<TableReport>();
                if (dtBySales != null && dtBySales.Rows.Count > 0)
                {
                    // Sorting through DefaultView and ToTable yields a new table ordered newest
                    // UpdateDate first.
                    dtBySales.DefaultView.Sort = "UpdateDate DESC";
                    dtBySales = dtBySales.DefaultView.ToTable();

                    foreach (DataRow row in dtBySales.Rows)
                    {
                        // A field whose text is "False" is treated as empty. For example, Phone
                        // "False" with Mobile "555" produces " - 555" after the phone label.
                        string customer = row["Customer"].ToString() != "False" ? row["Customer"].ToString() : string.Empty;
                        string date = (!row.IsNull("UpdateDate") ? row["UpdateDate"].ToString() : string.Empty);
                        string phone = row["Phone"].ToString() != "False" ? row["Phone"].ToString() : string.Empty;
                        string mobile = row["Mobile"].ToString() != "False" ? row["Mobile"].ToString() : string.Empty;
                        string country = row["Country"].ToString() != "False" ? row["Country"].ToString() : string.Empty;
                        string city = row["City"].ToString() != "False" ? row["City"].ToString() : string.Empty;
                        string street = row["Street"].ToString() != "False" ? row["Street"].ToString() : string.Empty;
                        string street2 = row["Street2"].ToString() != "False" ? row["Street2"].ToString() : string.Empty;
                        string prod = row["Product"].ToString() != "False" ? row["Product"].ToString() : string.Empty;

                        // The four arguments carry the order id, customer with product, update
                        // date, and phone with mobile, each behind its Arabic label.
                        TableReport report = new TableReport
                            ("  الطلب  :  " + row["id"].ToString(), " العميل  :  " + customer + " - " + prod, " التاريخ  :  " + date, " هاتف العميل : " + phone + " - " + mobile);
                        // The address goes in extra1, with the parts joined by spaces; empty parts
                        // leave extra spaces.
                        report.extra1 = " العنوان : " + country + " " + city + " " + street + " " + street2;
                        tableItems.Add(report);
                    }
                }
            }
            catch (Exception ex)
            {
                // Prefixes the exception message with a fixed server-error label for the toast.
                retMsg = "حدث خطأ بالخادم **>" + ex.Message;
            }
        }

        /// <summary>
        /// The menu icon closes this screen.
        /// </summary>
        private void MenuIconImageView_Click(object sender, EventArgs e)
        {
            this.Finish();
        }
    }
}
