/*
 * Shows a list of orders from QuotationClient.GetOrdersForSetup, newest date first, and offers a
 * context menu on each row to open it in InstallInvoice or to send it a setup status. GetDetails
 * runs on a worker task and fills three shared fields: lstdt holds the sorted rows, tableItems the
 * display items and retMsg any error. A continuation then builds a ReportsAdapter on the UI
 * thread. The same load runs on create, on pull-to-refresh and after the second menu action, and
 * ShowLoading toggles an overlay that also blocks Back while it is up.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Com.Wang.Avi;
using Android.Views;
using Android.Widget;
using AndroidGesture.Classes;
using Android.Graphics;
using System.Data;

namespace AndroidGesture
{
    [Activity(Label = "AllInvoicesForInstall")]
    public class AllInvoicesForInstall : Activity
    {
        private ListView listView;
        /// <summary>
        /// Sorted copy of the server rows. Its row order matches tableItems, so a list position
        /// indexes both in OnContextItemSelected.
        /// </summary>
        private DataTable lstdt;
        private AVLoadingIndicatorView avi;
        private SwipeRefreshLayout swipeRefreshLayout;
        private FrameLayout loadingLayout;
        private RelativeLayout otherLayout;
        /// <summary>
        /// True while the loading overlay is visible; OnBackPressed reads it.
        /// </summary>
        private bool isShowLoading;
        /// <summary>
        /// Error text from the last GetDetails call. It is cleared at the start of each call so an
        /// earlier error is not toasted again.
        /// </summary>
        private string retMsg;
        private List<TableReport> tableItems;
        public override void OnBackPressed()
        {
            // Back does nothing while the overlay is shown and works again once ShowLoading(false)
            // has run.
            if (!isShowLoading)
                base.OnBackPressed();
        }
        private void ShowLoading(bool isShowLoading)
        {
            // The parameter shadows the field, hence the explicit this.
            this.isShowLoading = isShowLoading;
            if (isShowLoading)
                loadingLayout.Visibility = ViewStates.Visible;
            else
                loadingLayout.Visibility = ViewStates.Invisible;
        }
        /// <summary>
        /// Recursively sets the clickable and focusable flags on leaf views. Only exact
        /// LinearLayout, RelativeLayout and ScrollView types are descended into; subclasses of
        /// these and any other ViewGroup get the flags on themselves instead of on their children.
        /// </summary>
        private void setContentClicable(ViewGroup view, bool Clickable)
        {
            for (int i = 0, count = view.ChildCount; i < count; i++)
            {
                View child = view.GetChildAt(i);
                if (child.GetType() == typeof(LinearLayout) || child.GetType() == typeof(RelativeLayout) || child.GetType() == typeof(ScrollView))
                    setContentClicable((ViewGroup)child, Clickable);
                else
                {
                    child.Clickable = Clickable;
                    child.Focusable = Clickable;
                    child.FocusableInTouchMode = Clickable;
                }
            }
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.DoneInvoices);
            // Pins the UI thread to en-US so numbers and dates format the same on every device
            // locale.
            var ci = new System.Globalization.CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            listView = FindViewById<ListView>(Resource.Id.listView);
            ImageView menuIconImageView = FindViewById<ImageView>(Resource.Id.menu_icon);
            avi = FindViewById<AVLoadingIndicatorView>(Resource.Id.avi);
            swipeRefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            loadingLayout = FindViewById<FrameLayout>(Resource.Id.loadingLayout);
            otherLayout = FindViewById<RelativeLayout>(Resource.Id.otherLayout);
            menuIconImageView.Click += MenuIconImageView_Click;
            listView.Adapter = null;
            RunOnUiThread(() => ShowLoading(true));
            // GetDetails makes synchronous server calls, so it runs on a worker; the continuation
            // goes back to the UI thread because views can only be touched there.
            Task.Run(() =>
            {
                GetDetails();
            }).ContinueWith(result =>
            {
                RunOnUiThread(() =>
                {
                    // tableItems stays null only when the first GetDetails call failed before
                    // assigning it. After a later failure it still holds the previous list, and
                    // after a success it is a new list that may be empty.
                    if (tableItems != null)
                    {
                        ReportsAdapter adapter = new ReportsAdapter(this, tableItems);
                        if (adapter != null)
                            listView.Adapter = adapter;
                    }
                    if (!string.IsNullOrEmpty(retMsg))
                        Toast.MakeText(this, retMsg, ToastLength.Short).Show();
                    ShowLoading(false);
                });
            });
            // Pull-to-refresh repeats the initial load and also clears the refresh spinner at the
            // end.
            if (swipeRefreshLayout != null)
            {
                swipeRefreshLayout.Refresh += (sender, e) =>
                {
                    RunOnUiThread(() => ShowLoading(true));
                    Task.Run(() =>
                    {
                        GetDetails();
                    }).ContinueWith(result =>
                    {
                        RunOnUiThread(() =>
                        {
                            if (tableItems != null)
                            {
                                ReportsAdapter adapter = new ReportsAdapter(this, tableItems);
                                if (adapter != null)
                                    listView.Adapter = adapter;
                            }
                            if (!string.IsNullOrEmpty(retMsg))
                                Toast.MakeText(this, retMsg, ToastLength.Short).Show();
                            ShowLoading(false);
                            swipeRefreshLayout.Refreshing = false;
                        });
                    });
                    
                };
            }
            // A long press on a row opens the menu built in OnCreateContextMenu.
            RegisterForContextMenu(listView);
        }
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            if (v.Id == Resource.Id.listView)
            {
                AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;
                // The item ids are their indexes 0 and 1, which are the cases handled in
                // OnContextItemSelected.
                string[] menuItems = { "أضافة تركيب", "بدون تركيب" };
                for (int i = 0; i < menuItems.Length; i++)
                {
                    menu.Add(0, i, i, menuItems[i]);
                }
            }
        }
        public override bool OnContextItemSelected(IMenuItem item)
        {
            AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
            var menuItemIndex = item.ItemId;
            // The list position maps directly to a row of lstdt because tableItems was built from
            // lstdt in the same order. That row's "id" is the document number used by both
            // actions.
            int docId = lstdt.Rows[info.Position]["id"].ToInt();
            switch (menuItemIndex)
            {
                case 0:
                    // Item 0 opens InstallInvoice with the id under the "docNo" extra.
                    Intent intent = new Intent(this, typeof(InstallInvoice));
                    intent.PutExtra("docNo", docId);
                    StartActivity(intent);
                    break;
                case 1:
                    // Item 1 asks for confirmation, then sends UpdateSetup with status 2 for this
                    // document and reloads the list.
                    var alt = new AlertDialog.Builder(this);
                    alt.SetTitle("تأكيد");
                    alt.SetMessage("هل تريد إلغاء التركيب؟");
                    alt.SetPositiveButton("نعم", (c, ev) =>
                    {
                        ShowLoading(true);
                        Task.Run(() =>
                        {
                            try
                            {
                                var UserName = LocalData.prefs.GetString("userName", "");
                                var Password = LocalData.prefs.GetString("password", "");
                                QuotationClient.UpdateSetup(UserName, Password, docId, 2);
                            }
                            catch (Exception ex)
                            {
                                // The error is toasted from the worker through RunOnUiThread, and
                                // GetDetails below still runs afterwards.
                                RunOnUiThread(() => Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show());
                            }
                            GetDetails();
                        }).ContinueWith(result =>
                        {
                            RunOnUiThread(() =>
                            {
                                listView.Adapter = new ReportsAdapter(this, tableItems);
                                ShowLoading(false);
                            });
                        });
                    });
                    alt.SetNeutralButton("لا", (c, ev) =>
                    {
                    });
                    alt.Show();
                    break;
            }
            return true;
        }

        private void MenuIconImageView_Click(object sender, EventArgs e)
        {
            Finish();
        }
        /// <summary>
        /// Fetches the orders with the stored credentials and sorts them by the "date" column
        /// descending. Each row becomes a TableReport of three labelled lines (name, date, product)
        /// with a null fourth argument. It is called on worker threads and writes lstdt, tableItems
        /// and retMsg, which the UI-thread continuations read afterwards.
        /// </summary>
        private void GetDetails()
        {
            retMsg = null;
            try
            {
                var UserName = LocalData.prefs.GetString("userName", "");
                var Password = LocalData.prefs.GetString("password", "");
                lstdt = QuotationClient.GetOrdersForSetup(UserName, Password);

                // A fresh list on each call, so a null or empty result gives an empty list instead
                // of the old items.
                tableItems = new List<TableReport>();
                if (lstdt != null && lstdt.Rows.Count > 0)
                {
                    lstdt.DefaultView.Sort = "date DESC";
                    // ToTable copies the rows in the view's sorted order, so lstdt itself is
                    // reordered, not just its view.
                    lstdt = lstdt.DefaultView.ToTable();
                    foreach (DataRow row in lstdt.Rows)
                    {
                        var item = new TableReport(
                            " أمر البيع  :  " + row["name"].ToString(),
                            " التاريخ  :  " + row["date"].ToString(),
                            " الصنف  :  " + row["Product"].ToString(),
                            null
                            );
                        tableItems.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is only stored here; the caller's continuation toasts it.
                retMsg = "حدث خطأ بالخادم **>" + ex.Message;
            }
        }
    }
}
