/*
 * Lists the user's sales invoices, choosing the paid or unpaid list by the isPayed extra that
 * MainActivity sets. OnCreate shows the loading overlay, awaits GetDetails, hides the overlay and
 * only then attaches swipe-to-refresh, which repeats the same load. GetDetails fetches a table
 * with the stored credentials, sorts it descending by date_invoice and turns each row into a
 * TableReport shown through ReportsAdapter. Back is ignored while loading, and the header icon
 * closes the screen.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using AndroidGesture.Classes;
using System.Data;
using Android.Graphics;
using System.Collections.Generic;
using Android.Content;
using Java.Lang;
using Android.Content.PM;
using static Android.Widget.TextView;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Globalization;
using Com.Wang.Avi;

namespace AndroidGesture
{
    [Activity(Label = "NotPaidInvoicesReport")]
    public class NotPaidInvoicesReport : Activity
    {
        ListView listView;
        AVLoadingIndicatorView avi;
        SwipeRefreshLayout swipeRefreshLayout;
        FrameLayout loadingLayout;
        RelativeLayout otherLayout;
        TextView header;
        /// <summary>
        /// True while the overlay is visible; OnBackPressed returns without going back during that
        /// time.
        /// </summary>
        bool isShowLoading;
        /// <summary>
        /// Extra set by MainActivity; only the exact string "True" selects the paid list, and
        /// anything else, including a missing extra, selects the unpaid one.
        /// </summary>
        string isPayed;

        public override void OnBackPressed()
        {
            if (!isShowLoading)
            {
                base.OnBackPressed();
            }
        }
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
        /// Same walk as in MainActivity: it recurses only into children of exact type LinearLayout,
        /// RelativeLayout or ScrollView and sets the clickable and focusable flags on every other
        /// child.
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
        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.NotPaidInvoicesReport);

            // The en-US culture keeps the ToString output used for amounts and dates independent
            // of the device locale.
            var cultureInfo = new CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
            avi = FindViewById<AVLoadingIndicatorView>(Resource.Id.avi);
            listView = FindViewById<ListView>(Resource.Id.listView1); swipeRefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.refresher);
            ImageView layoutImageView = FindViewById<ImageView>(Resource.Id.imgVwMain);
            loadingLayout = FindViewById<FrameLayout>(Resource.Id.loadingLayout);
            otherLayout = FindViewById<RelativeLayout>(Resource.Id.otherLayout);
            header = FindViewById<TextView>(Resource.Id.txtVwHeader);
            isPayed = Intent.GetStringExtra("isPayed");
            layoutImageView.Click += MenuIconImageView_Click;
            RunOnUiThread(() =>
            {
                ShowLoading(true);
            });

            await GetDetails();

            ShowLoading(false);

            // Attached only after the first load completes; Refreshing is set false afterwards to
            // stop the refresh spinner.
            swipeRefreshLayout.Refresh += async delegate
            {
                RunOnUiThread(() =>
                {
                    ShowLoading(true);
                });

                await GetDetails();

                swipeRefreshLayout.Refreshing = false;
                ShowLoading(false);
            };
        }


        /// <summary>
        /// Clears the adapter first so old rows vanish while loading; ShowLoading(false) is called
        /// on every path, including the catch, so the overlay comes down after a failed call too.
        /// </summary>
        private async Task GetDetails()
        {

            try
            {
                List<TableReport> tableItems = new List<TableReport>();
                listView.Adapter = null;
                string userName = LocalData.prefs.GetString("userName", "");
                string password = LocalData.prefs.GetString("password", "");
                DataTable dt = null;
                string txtHeader;
                // The paid list uses GetPaidAsync and one heading for the reference column, the
                // unpaid list uses GetNotPaidAsync and another, and the header text changes to
                // match.
                if (isPayed == "True")
                {
                    dt = await InvoiceClient.GetPaidAsync(userName, password);
                    header.Text = "تقرير المبيعات المورده";
                    txtHeader = "رقم الفاتورة";
                }
                else
                {
                    dt = await InvoiceClient.GetNotPaidAsync(userName, password);
                    header.Text = "تقرير المبيعات الغير مورده";
                    txtHeader = " أمر البيع";
                }

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Sorting through DefaultView and copying with ToTable gives a new table
                        // in descending date_invoice order, compared by the column's data type, so
                        // a text column sorts as text.
                        dt.DefaultView.Sort = "date_invoice DESC";

                        dt = dt.DefaultView.ToTable();


                        // getting values
                        foreach (DataRow dr in dt.Rows)
                        {

                            // getting values
                            string dateInvoice = dr["date_invoice"].ToString() != "False" ? dr["date_invoice"].ToString() : string.Empty;
                            // A value whose text is "False" is shown as empty; originOld adds " /
                            // " only when present, so origin SO5 with originOld SO2 gives "SO5 /
                            // SO2", while originOld "False" gives just "SO5".
                            string state = dr["state"].ToString() != "False" ? dr["state"].ToString() : string.Empty;
                            string customerName = dr["customerName"].ToString() != "False" ? dr["customerName"].ToString() : string.Empty;
                            string origin = dr["origin"].ToString() != "False" ? dr["origin"].ToString() : string.Empty;
                            string originOld = dr["originOld"].ToString() != "False" ? " / " + dr["originOld"].ToString() : string.Empty;

                            string amount_total = dr["amount_total"].ToString() != "False" ? dr["amount_total"].ToString() : string.Empty;
                            string currency = dr["currency"].ToString() != "False" ? dr["currency"].ToString() : string.Empty;
                            string invoiceItems = dr["invoiceItems"].ToString() != "False" ? dr["invoiceItems"].ToString() : string.Empty;
                            // Date and state combine as the date followed by the state in
                            // parentheses.
                            string txtdate_invoice = dateInvoice + " (" + state + ")";
                            // add to table
                            TableReport report = new TableReport("تاريخ الفاتورة  :  " + txtdate_invoice, " أسم العميل  :  " + customerName,
                            txtHeader + " : " + origin + originOld, "الأصناف : " + invoiceItems);
                            // extra1 carries the total followed by the currency; for example 150
                            // and USD give a line ending in "150 USD".
                            report.extra1 = "السعر الأجمالى : " + amount_total + " " + currency;
                            tableItems.Add(report);
                        }


                        // The adapter is set only when rows exist; a null or empty table leaves
                        // the list cleared.
                        ReportsAdapter adapter = new ReportsAdapter(this, tableItems);
                        listView.Adapter = adapter;
                    }

                    ShowLoading(false);
                }
                else
                {
                    ShowLoading(false);
                }
            }
            catch (System.Exception ex)
            {
                ShowLoading(false);

                Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show();
            }
        }
        /// <summary>
        /// The header icon only finishes the activity, returning to the screen that started it.
        /// </summary>
        private void MenuIconImageView_Click(object sender, EventArgs e)
        {


            Finish();
        }

    }
}
