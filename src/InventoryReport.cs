/*
 * Fetches a warehouse report on a background task and shows each row's name and quantity in a
 * ListView. OnCreate shows the loading overlay, starts the fetch, then rebinds the list on the UI
 * thread in a continuation. The fetch passes its results through the tableItems and retMsg fields.
 * Pull-to-refresh repeats the same fetch and rebind, then clears the refresh spinner.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidGesture.Classes;
using Com.Wang.Avi;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace AndroidGesture
{
    [Activity(Label = "InventoryReport")]
    public class InventoryReport : Activity
    {
        ListView listView;
        AVLoadingIndicatorView avi;
        private Android.Support.V4.Widget.SwipeRefreshLayout swipeRefreshLayout;
        private FrameLayout loadingLayout;
        private RelativeLayout otherLayout;
        /// <summary>
        /// Set by ShowLoading; while true, OnBackPressed ignores the back key.
        /// </summary>
        private bool isShowLoading;
        /// <summary>
        /// Error text from the last GetDetails run, or null; read by the UI continuation after the
        /// task ends.
        /// </summary>
        string retMsg;
        /// <summary>
        /// Rows built by GetDetails on a worker thread; the continuation reads it after the task
        /// finishes.
        /// </summary>
        List<TableItem> tableItems;
        public override void OnBackPressed()
        {
            if (!isShowLoading)
                base.OnBackPressed();
        }
        private void ShowLoading(bool isShowLoading)
        {
            this.isShowLoading = isShowLoading;
            if (isShowLoading)
                loadingLayout.Visibility = ViewStates.Visible;
            else
                loadingLayout.Visibility = ViewStates.Invisible;
        }
        /// <summary>
        /// Recurses only into views whose exact type is LinearLayout, RelativeLayout or ScrollView;
        /// any other view, including subclasses of those, is treated as a leaf.
        /// </summary>
        private void setContentClicable(ViewGroup view, bool Clickable)// set the contents to clickable and focusable
        {
            int childcount = view.ChildCount;
            for (int i = 0; i < childcount; i++)
            {
                View v = view.GetChildAt(i);
                if (v.GetType() == typeof(LinearLayout) || v.GetType() == typeof(RelativeLayout) || v.GetType() == typeof(ScrollView))
                    setContentClicable((ViewGroup)v, Clickable);
                else
                {
                    v.Clickable = Clickable;
                    v.Focusable = Clickable;
                    v.FocusableInTouchMode = Clickable;
                }
            }
        } //set content clickable

        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);
            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.InventoryReport);
            // en-US keeps number formatting on this thread independent of the device locale.
            System.Globalization.CultureInfo current = new System.Globalization.CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = current;
            System.Threading.Thread.CurrentThread.CurrentUICulture = current;
            listView = FindViewById<ListView>(Resource.Id.listView);
            avi = FindViewById<Com.Wang.Avi.AVLoadingIndicatorView>(Resource.Id.avi);
            swipeRefreshLayout = FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.swiperefresh);
            loadingLayout = FindViewById<FrameLayout>(Resource.Id.loadingLayout);
            otherLayout = FindViewById<RelativeLayout>(Resource.Id.otherLayout);
            ImageView imgmenu = FindViewById<ImageView>(Resource.Id.menu_icon_img);
            imgmenu.Click += MenuIconImageView_Click;

            // Starts with no adapter, so the list is empty until the first fetch completes.
            listView.Adapter = null;
            this.RunOnUiThread(() =>
            {
                ShowLoading(true);
            });
            // The fetch runs on a pool thread; the continuation runs whether or not it succeeded
            // and marshals back to the UI thread before touching views.
            Task.Run(() =>
            {
                GetDetails();
            }).ContinueWith((result) =>
            {
                RunOnUiThread(() =>
                {
                    // Binds a fresh HomeScreenAdapter over the latest items; an error toast
                    // follows when retMsg was set.
                    if (tableItems != null)
                    {
                        HomeScreenAdapter adapter = new HomeScreenAdapter(this, tableItems);
                        if (adapter != null)
                        {
                            listView.Adapter = adapter;
                        }
                    }
                    if (!string.IsNullOrEmpty(retMsg))
                        Toast.MakeText(this, retMsg, ToastLength.Short).Show();
                    ShowLoading(false);
                });
            });

            if (swipeRefreshLayout != null)
            {
                // A refresh doesn't raise the overlay, but the continuation still calls
                // ShowLoading(false) and stops the refresh indicator.
                swipeRefreshLayout.Refresh += delegate
                {
                    Task.Run(() =>
                    {
                        GetDetails();
                    }).ContinueWith((result) =>
                    {
                        RunOnUiThread(() =>
                        {
                            if (tableItems != null)
                            {
                                HomeScreenAdapter adapter = new HomeScreenAdapter(this, tableItems);
                                if (adapter != null)
                                {
                                    listView.Adapter = adapter;
                                }
                            }
                            if (!string.IsNullOrEmpty(retMsg))
                                Toast.MakeText(this, retMsg, ToastLength.Short).Show();
                            ShowLoading(false);
                            swipeRefreshLayout.Refreshing = false;
                        });
                    });
                };
            }
        }

        /// <summary>
        /// Clears retMsg first so an old error isn't shown again after a successful refresh.
        /// </summary>
        private void GetDetails()
        {
            retMsg = null;
            try
            {
                string strUserName = LocalData.prefs.GetString("userName", "");
                string strPassword = LocalData.prefs.GetString("password", "");
                // tableItems is replaced only after this call returns, so if it throws, the
                // previous list stays in place and is rebound.
                DataTable data = StockClient.WarehouseReport(strUserName, strPassword);
                tableItems = new List<TableItem>();
                if (data != null && data.Rows.Count > 0)
                {
                    foreach (DataRow dr in data.Rows)
                    {
                        // Each row becomes a TableItem of a labelled name, null, and a labelled
                        // quantity.
                        tableItems.Add(new TableItem(" الصنف  :  " + dr["name"].ToString(), null, "  الكمية  :  " + dr["qty"].ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through retMsg, which holds a server-error prefix plus the
                // exception message.
                retMsg = "حدث خطأ بالخادم **>" + ex.Message;
            }
        }
        /// <summary>
        /// Closes this activity and returns to the one below it on the back stack.
        /// </summary>
        private void MenuIconImageView_Click(object sender, EventArgs e)
        {
            Finish();
        }

    }
}
