/*
 * Lets the user turn a loaded order into an invoice by pairing it with a second order chosen from
 * a spinner. When started with a positive "docNo" extra, GetOrderData fetches that order, shows
 * its products and fills the spinner from the setup list. Picking a spinner row sets soId;
 * BtnView_Click then loads that order's amounts and products and reveals the save button. Saving
 * asks for confirmation, runs Accept on a worker thread and reads its outcome from the shared
 * saveRslt and saveTost fields. Editing the discount recomputes the taxed price.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidGesture.Classes;

namespace AndroidGesture
{
    [Activity(Label = "InstallInvoice")]
    public class InstallInvoice : Activity
    {
        Button btnView;
        ImageView btnSave;
        TextView lblSoNo, lblitems;
        Spinner soSpinner;
        TextView lblService;
        EditText txtprice, txtdiscount, txtpriceAfterTax;
        /// <summary>
        /// Id of the order passed in the "docNo" extra; Accept requires it to be above zero.
        /// </summary>
        private int DocId = 0;
        /// <summary>
        /// Spinner source table; its row order matches the spinner positions, so
        /// SoSpinner_ItemSelected can look up ids in it.
        /// </summary>
        DataTable dtso;
        /// <summary>
        /// Id of the spinner-selected order; zero means nothing usable is selected, which stops
        /// both GetDetails and Accept.
        /// </summary>
        private int soId;
        /// <summary>
        /// Text of the selected spinner entry before its first "/", trimmed; used as the lookup key
        /// into dtso.
        /// </summary>
        private string strSelDocNo;
        /// <summary>
        /// Part of the loaded order's name before the first "/"; Accept needs it to be non-empty.
        /// </summary>
        private string strOrigin;
        private int intCustomerInOrder;
        private Com.Wang.Avi.AVLoadingIndicatorView avi;
        private FrameLayout loadingLayout;
        private RelativeLayout otherLayout;
        /// <summary>
        /// True while the loading overlay is up; OnBackPressed reads it to block leaving
        /// mid-request.
        /// </summary>
        private bool isShowLoading;
        /// <summary>
        /// Error text written by Accept on the worker thread and shown by the UI continuation in
        /// BtnSave_Click.
        /// </summary>
        string saveTost;
        /// <summary>
        /// Outcome flag set by Accept and read after the worker task finishes.
        /// </summary>
        bool saveRslt;

        /// <summary>
        /// Async void, so the awaited load finishes after OnCreate has returned; the title feature
        /// must be requested before SetContentView.
        /// </summary>
        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.install);
            // Fixing en-US makes decimal ToString and parsing on this thread use "." as the
            // separator, e.g. 94.5 renders as "94.5" whatever the device locale.
            CultureInfo current = new CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = current;
            System.Threading.Thread.CurrentThread.CurrentUICulture = current;
            avi = FindViewById<Com.Wang.Avi.AVLoadingIndicatorView>(Resource.Id.avi);
            loadingLayout = FindViewById<FrameLayout>(Resource.Id.loadingLayout);
            otherLayout = FindViewById<RelativeLayout>(Resource.Id.otherLayout);

            ImageView imgmenu = FindViewById<ImageView>(Resource.Id.menu_icon_img);
            imgmenu.Click += MenuIconImageView_Click;
            btnSave = FindViewById<ImageView>(Resource.Id.btnSave);
            btnView = FindViewById<Button>(Resource.Id.btnView);
            // Stays hidden until GetDetails has loaded a selected order's lines.
            btnSave.Visibility = ViewStates.Invisible;
            btnView.Click += BtnView_Click;
            btnSave.Click += BtnSave_Click;
            lblSoNo = FindViewById<TextView>(Resource.Id.tvSONo);
            lblitems = FindViewById<TextView>(Resource.Id.tvitems);
            soSpinner = FindViewById<Spinner>(Resource.Id.spSO);
            soSpinner.ItemSelected += SoSpinner_ItemSelected;
            lblService = FindViewById<TextView>(Resource.Id.tvService);
            txtprice = FindViewById<EditText>(Resource.Id.txtPrice);
            txtdiscount = FindViewById<EditText>(Resource.Id.txtDiscount);
            txtpriceAfterTax = FindViewById<EditText>(Resource.Id.txtTaxDiscount);
            // Any write to txtdiscount, including the resets to "0.00", raises this handler and
            // rewrites txtpriceAfterTax.
            txtdiscount.TextChanged += Txtdiscount_TextChanged;

            // A missing or non-positive docNo leaves the screen empty with no spinner entries.
            if (Intent.HasExtra("docNo"))
            {
                DocId = Intent.GetIntExtra("docNo", 0);
                if (DocId > 0)
                {
                    this.RunOnUiThread(() =>
                    {
                        ShowLoading(true);
                    });
                    await GetOrderData();
                    ShowLoading(false);
                }
            }
        }
        /// <summary>
        /// Android calls OnResume after OnCreate and again on every return to this activity, so the
        /// order and spinner are reloaded each time.
        /// </summary>
        protected async override void OnResume()
        {
            base.OnResume();

            if (Intent.HasExtra("docNo"))
            {
                DocId = Intent.GetIntExtra("docNo", 0);
                if (DocId > 0)
                {
                    this.RunOnUiThread(() =>
                    {
                        ShowLoading(true);
                    });
                    await GetOrderData();
                    ShowLoading(false);
                }
            }
        }

        /// <summary>
        /// Back is ignored while a request is in flight, so the user can't leave before the
        /// continuation touches the views.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!isShowLoading)
                base.OnBackPressed();
        }


        /// <summary>
        /// Hides btnView while loading so a second details request can't be started mid-load.
        /// </summary>
        private void ShowLoading(bool isShowLoading)
        {
            this.isShowLoading = isShowLoading;
            if (isShowLoading)
            {
                btnView.Visibility = ViewStates.Invisible;
                loadingLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                btnView.Visibility = ViewStates.Visible;
                loadingLayout.Visibility = ViewStates.Invisible;
            }
        }
        /// <summary>
        /// Recurses only into views whose exact type is LinearLayout, RelativeLayout or ScrollView,
        /// because GetType() == is used; subclasses of these are treated as leaves.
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
        /// <summary>
        /// Clears earlier results first so a failed or empty response leaves blank fields and a
        /// hidden save button.
        /// </summary>
        private async Task GetOrderData()
        {
            btnSave.Visibility = ViewStates.Invisible;
            lblService.Text = string.Empty;
            lblitems.Text = string.Empty;
            txtprice.Text = "0.00";
            txtpriceAfterTax.Text = "0.00";
            // Written last, so the discount handler runs with price and discount both at "0.00".
            txtdiscount.Text = "0.00";
            try
            {
                string strUserName = LocalData.prefs.GetString("userName", "");
                string strPassword = LocalData.prefs.GetString("password", "");

                // Takes only the first returned record; a null or empty result leaves the cleared
                // fields as they are.
                List<IDictionary<string, object>> data = QuotationClient.GetByIdDtl(strUserName, strPassword, DocId);
                if (data != null && data.Count > 0)
                {
                    IDictionary<string, object> order = data[0];
                    // Keeps the name text before the first "/", e.g. "AB12 / X" gives "AB12".
                    strOrigin = order["name"].ToString().Split("/")[0].Trim();
                    lblSoNo.Text = order["name"].ToString();
                    intCustomerInOrder = Ext.ToInt(order["partnerId"]);
                    // The order's lines arrive as a serialized string inside the record and are
                    // deserialized into a list of dictionaries.
                    List<IDictionary<string, object>> lines = Serializer<List<IDictionary<string, object>>>.Desrialize(order["lines"].ToString());

                    if (lines != null)
                    {
                        // Several lines are appended after the existing text, so lines A and B
                        // produce " + A + B"; a single line is shown as-is. A "productName"
                        // reading "False" counts as an empty name.
                        if (lines.Count > 1)
                        {
                            foreach (var item in lines)
                            {
                                var product = item["productName"].ToString() != "False" ? item["productName"].ToString() : string.Empty;
                                lblitems.Text = string.Format("{0} + {1}", lblitems.Text, product);

                            }
                        }
                        else if (lines.Count > 0)
                        {
                            var item = lines[0];
                            var product = item["productName"].ToString() != "False" ? item["productName"].ToString() : string.Empty;
                            lblitems.Text = product;
                        }

                        // The spinner is filled only when the order had a lines list and this
                        // setup call returns rows.
                        DataTable dtSetup = await QuotationClient.GetSetUpBySalesPersonAsync(strUserName, strPassword);

                        if (dtSetup != null && dtSetup.Rows.Count > 0)
                        {
                            // Builds a table with an id 0 and empty name placeholder row, so the
                            // spinner can start with nothing chosen.
                            dtso = new DataTable();
                            dtso.Columns.Add("id");
                            dtso.Columns.Add("name");
                            DataRow emptyRow = dtso.NewRow();
                            emptyRow["id"] = 0;
                            emptyRow["name"] = "";
                            dtso.Rows.Add(emptyRow);
                            // MissingSchemaAction.Ignore keeps only the id and name columns from
                            // dtSetup.
                            dtso.Merge(dtSetup, true, MissingSchemaAction.Ignore);
                            dtso.DefaultView.Sort = "name";
                            // Rebuilding from the sorted view fixes the row order; the columns
                            // were added without a type, so they are strings and sort as text,
                            // putting the empty placeholder first.
                            dtso = dtso.DefaultView.ToTable();

                            var soDataSource = new List<string>();
                            foreach (DataRow dr in dtso.Rows)
                            {
                                soDataSource.Add(dr["name"].ToString());
                            }
                            // Spinner items are the name strings in the same order as dtso rows.
                            var dataAdapterSource = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, soDataSource);
                            dataAdapterSource.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                            soSpinner.Adapter = dataAdapterSource;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during loading or deserialization ends in a short toast carrying the
                // exception message.
                Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show();
            }
        }
        /// <summary>
        /// Recomputes the price after discount plus 5% tax from the current field texts.
        /// </summary>
        private void Txtdiscount_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            decimal price = Ext.ToDecimal(txtprice.Text.Trim());
            decimal discount = Ext.ToDecimal(txtdiscount.Text.Trim());

            // For price 100 and discount 10: 100 − 10 = 90, tax 90 × 5 / 100 = 4.5, result 94.5,
            // shown rounded to two places. A discount equal to or above the price shows "00.00".
            if (discount < price)
            {
                decimal discountedPriceWithoutTax = price - discount;
                decimal tax = discountedPriceWithoutTax * 5 / 100;
                decimal priceafterTax = discountedPriceWithoutTax + tax;
                txtpriceAfterTax.Text = Math.Round(priceafterTax, 2).ToString();
            }
            else
            {
                txtpriceAfterTax.Text = "00.00";
            }
        }
        /// <summary>
        /// Clears the selection and pricing first, so picking the empty placeholder leaves soId at
        /// 0.
        /// </summary>
        void SoSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            soId = 0;
            lblService.Text = string.Empty;
            txtprice.Text = "0.00";
            txtpriceAfterTax.Text = "0.00";
            txtdiscount.Text = "0.00";
            if (dtso != null)
            {
                Spinner spinner = (Spinner)sender;
                // Compares only the text before the first "/", the same key rule as in
                // GetOrderData.
                strSelDocNo = spinner.GetItemAtPosition(e.Position).ToString().Split("/")[0].Trim();
                if (!string.IsNullOrEmpty(strSelDocNo))
                {
                    foreach (DataRow dr in dtso.Rows)
                    {
                        // The first row whose prefix matches wins, so rows sharing a prefix all
                        // resolve to the earliest id.
                        if (dr["name"].ToString().Split("/")[0].Trim().Equals(strSelDocNo))
                        {
                            soId = Ext.ToInt(dr["id"]);
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Asks for confirmation; only the positive button starts the invoice request.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            Android.App.AlertDialog _dialog = null;
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle("تأكيد");
            builder.SetMessage("هل تريد إنشاء الفاتورة؟");
            // The dialog reference is captured by the lambda and assigned by builder.Show() below,
            // so it is set by the time a button is tapped.
            builder.SetPositiveButton("نعم", (c, ev) =>
            {
                if (_dialog != null)
                    _dialog.Dismiss();

                this.RunOnUiThread(() => { ShowLoading(true); });
                // Accept runs on a pool thread so the network call doesn't block the UI; the
                // continuation runs regardless of how the task ended and hops back with
                // RunOnUiThread to touch views.
                Task.Run(() =>
                {
                    Accept();
                }).ContinueWith((result) =>
                {
                    RunOnUiThread(() =>
                    {
                        // On success, hides save and opens MainActivity; on failure, shows
                        // saveTost or a generic server-error toast when saveTost is empty.
                        if (saveRslt)
                        {
                            ShowLoading(false);
                            Toast.MakeText(this, "تم إنشاء الفاتورة", ToastLength.Short).Show();
                            btnSave.Visibility = ViewStates.Invisible;
                            Android.Content.Intent mainActivityIntent = new Intent(this, typeof(MainActivity));
                            StartActivity(mainActivityIntent);
                        }
                        else
                        {
                            ShowLoading(false);
                            if (!string.IsNullOrEmpty(saveTost))
                                Toast.MakeText(this, saveTost, ToastLength.Short).Show();
                            else
                                Toast.MakeText(this, "حدث خطأ بالخادم", ToastLength.Short).Show();
                        }
                    });
                });
            });
            builder.SetNeutralButton("لا", (c, ev) =>
            {
                // Do nothing.
            });
            _dialog = builder.Show();
        }
        /// <summary>
        /// Runs off the UI thread and reports only through saveRslt and saveTost, never through
        /// views.
        /// </summary>
        private void Accept()
        {
            try
            {
                string strUserName = LocalData.prefs.GetString("userName", "");
                string strPassword = LocalData.prefs.GetString("password", "");

                // All four values must be set: a selected order, a loaded order, a selection key
                // and an origin.
                if (soId > 0 && DocId > 0 && !string.IsNullOrEmpty(strSelDocNo) && !string.IsNullOrEmpty(strOrigin))
                {
                    decimal discount = Ext.ToDecimal(txtdiscount.Text.Trim());
                    InvoiceClient.CreateInvoiceSetupAfterSale(strUserName, strPassword, soId, DocId, intCustomerInOrder, (double)discount);

                    // Reached only when CreateInvoiceSetupAfterSale returns without throwing.
                    saveRslt = true;
                }
            }
            catch (Exception ex)
            {
                saveTost = "حدث خطأ بالخادم **>" + ex.Message;
                saveRslt = false;
            }
        }
        /// <summary>
        /// Resets pricing before loading; writing txtdiscount fires the discount handler on the
        /// reset values.
        /// </summary>
        private void BtnView_Click(object sender, EventArgs e)
        {
            lblService.Text = string.Empty;
            txtprice.Text = "0.00";
            txtpriceAfterTax.Text = "0.00";
            txtdiscount.Text = "0.00";
            GetDetails();
        }
        /// <summary>
        /// Fetches the spinner-selected order by soId synchronously on the UI thread and fills the
        /// price fields and service label.
        /// </summary>
        private void GetDetails()
        {
            btnSave.Visibility = ViewStates.Invisible;
            if (soId != 0)
            {
                try
                {
                    string strUserName = LocalData.prefs.GetString("userName", "");
                    string strPassword = LocalData.prefs.GetString("password", "");

                    List<IDictionary<string, object>> data = QuotationClient.GetByIdDtl(strUserName, strPassword, soId);
                    if (data != null && data.Count > 0)
                    {
                        IDictionary<string, object> order = data[0];
                        decimal amountUntax = Math.Round(Ext.ToDecimal(order["amountUntax"]), 2);
                        decimal amountTotal = Math.Round(Ext.ToDecimal(order["amountTotal"]), 2);
                        txtprice.Text = amountUntax.ToString();
                        txtdiscount.Text = "0.00";
                        // Written after txtdiscount, so the server's total replaces the value the
                        // discount handler just computed.
                        txtpriceAfterTax.Text = amountTotal.ToString();
                        List<IDictionary<string, object>> lines = Serializer<List<IDictionary<string, object>>>.Desrialize(order["lines"].ToString());
                        if (lines != null)
                        {
                            // Same joining rule as GetOrderData: several lines give " + A + B",
                            // one line is shown bare.
                            if (lines.Count > 1)
                            {
                                foreach (var item in lines)
                                {
                                    var product = item["productName"].ToString() != "False" ? item["productName"].ToString() : string.Empty;
                                    lblService.Text = string.Format("{0} + {1}", lblService.Text, product);

                                }
                            }
                            else
                            {
                                var item = lines[0];
                                var product = item["productName"].ToString() != "False" ? item["productName"].ToString() : string.Empty;
                                lblService.Text = product;
                            }
                            // Save becomes available only after a lines list was read for the
                            // selected order.
                            btnSave.Visibility = ViewStates.Visible;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show();
                }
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
