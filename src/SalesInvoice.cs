/*
 * Drives one Android screen that links a delivery request to a sales order and asks the back
 * office to invoice it. Loading runs in OnCreate and again in OnResume when the intent carries a
 * positive docNo. GetLeadData fills the customer fields and the order spinner, and the spinner
 * handler turns the chosen row into soId. BtnView_Click then pulls that order's lines, prices and
 * lot through GetDetails, and after confirmation BtnSave_Click runs Accept or AcceptSetup on a
 * worker task. The src extra ("s" or "i") picks both the order list and the save path. State
 * passes between these steps only through instance fields such as soId, productIds, intLotId,
 * saveRslt and saveTost, so each step relies on the one before it.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Widget;
using Android.OS;
using AndroidGesture.Classes;
using System.Data;
using Newtonsoft.Json;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Text;
using Android.Views;
using Com.Wang.Avi;
using System.Globalization;
using System.Threading;
using System.Linq;

namespace AndroidGesture
{
    [Activity(Label = "SalesInvoice")]
    public class SalesInvoice : Activity
    {
        Button btnView;
        ImageView btnSave;
        EditText txtDocNo, txtprice, txtDiscount, txtpriceAfterTax, txtphone, txtcustomerName, txtPayWay;
        Spinner salesSpinner;
        TextView lblitem, lblserial;
        /// <summary>
        /// Delivery request id from the docNo extra. While it is 0 nothing is loaded and both
        /// accept methods skip the invoice call.
        /// </summary>
        private int DocId = 0;
        /// <summary>
        /// Spinner backing table: a blank row with id 0 plus the merged orders, sorted by name, so
        /// that spinner position N is row N here.
        /// </summary>
        private DataTable dtso;
        private int soId = 0;
        /// <summary>
        /// Lot of the first order line with a nonzero lotId, or 0 when there is none. The value
        /// decides which CreateInvoice overload Accept calls.
        /// </summary>
        private int intLotId = 0;
        /// <summary>
        /// Text before the first "/" of the chosen spinner label. It is sent as the document number
        /// when invoicing.
        /// </summary>
        string strSelDocNo = string.Empty;
        private int intCustomerInOppt = 0;
        private int whId = 0;
        /// <summary>
        /// Product ids of the loaded order's lines, in line order. Accept searches them for
        /// productinLead.
        /// </summary>
        private int[] productIds;
        private int productinLead;
        private string src = string.Empty;

        private AVLoadingIndicatorView avi;
        private FrameLayout loadingLayout;
        private RelativeLayout otherLayout;
        /// <summary>
        /// Written only by ShowLoading. OnBackPressed reads it to stay on the screen while a
        /// request runs.
        /// </summary>
        private bool isShowLoading = false;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.SalesInvoice);

            // Fixing en-US makes decimal ToString write a dot separator, which matches the "0.00"
            // literals used when fields are reset.
            CultureInfo culture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            FindViewById<ImageView>(Resource.Id.MenuIconImageView).Click += MenuIconImageView_Click;

            avi = FindViewById<AVLoadingIndicatorView>(Resource.Id.avi);
            loadingLayout = FindViewById<FrameLayout>(Resource.Id.loadingLayout);
            otherLayout = FindViewById<RelativeLayout>(Resource.Id.otherLayout);

            btnView = FindViewById<Button>(Resource.Id.btnView);
            btnSave = FindViewById<ImageView>(Resource.Id.btnSave);
            lblitem = FindViewById<TextView>(Resource.Id.lblitem);
            lblserial = FindViewById<TextView>(Resource.Id.lblserial);

            txtprice = FindViewById<EditText>(Resource.Id.txtprice);
            txtDiscount = FindViewById<EditText>(Resource.Id.txtDiscount);
            txtpriceAfterTax = FindViewById<EditText>(Resource.Id.txtpriceAfterTax);

            // The handler also fires whenever code assigns txtDiscount.Text, so every reset below
            // recomputes the after-tax field.
            txtDiscount.TextChanged += TxtDiscount_TextChanged;

            // Save stays hidden until GetDetails has loaded an order.
            btnSave.Visibility = ViewStates.Invisible;

            btnView.Click += BtnView_Click;
            btnSave.Click += BtnSave_Click;

            salesSpinner = FindViewById<Spinner>(Resource.Id.salesSpinner);
            salesSpinner.ItemSelected += salesSpinner_ItemSelected;

            txtDocNo = FindViewById<EditText>(Resource.Id.txtDocNo);
            txtcustomerName = FindViewById<EditText>(Resource.Id.txtcustomerName);
            txtphone = FindViewById<EditText>(Resource.Id.txtphone);
            txtPayWay = FindViewById<EditText>(Resource.Id.txtPayWay);

            // src is expected to be "s" (draft orders, saved by Accept) or "i" (setup orders,
            // saved by AcceptSetup). Any other value leaves the spinner empty and makes the Yes
            // button run no save.
            if (Intent.HasExtra("src"))
            {
                src = Intent.GetStringExtra("src");
            }

            if (Intent.HasExtra("docNo"))
            {
                DocId = Intent.GetIntExtra("docNo", 0);

                if (DocId > 0)
                {
                    RunOnUiThread(() =>
                    {
                        ShowLoading(true);
                    });

                    // The continuation after await returns to the UI thread, so ShowLoading(false)
                    // runs after the fields and spinner are filled.
                    await GetLeadData();

                    ShowLoading(false);
                    btnSave.Visibility = ViewStates.Invisible;
                }
            }
        }

        public override void OnBackPressed()
        {
            // Back presses are ignored while the loading overlay is up.
            if (isShowLoading)
                return;

            base.OnBackPressed();
        }

        /// <summary>
        /// Shows the overlay and hides both buttons during a request. Turning it off makes both
        /// buttons visible again and hides the overlay.
        /// </summary>
        private void ShowLoading(bool isShowLoading)
        {
            this.isShowLoading = isShowLoading;

            if (isShowLoading)
            {
                btnView.Visibility = ViewStates.Invisible;
                btnSave.Visibility = ViewStates.Invisible;

                loadingLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                btnView.Visibility = ViewStates.Visible;
                btnSave.Visibility = ViewStates.Visible;

                loadingLayout.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Walks the view tree, recursing only into views whose exact runtime type is LinearLayout,
        /// RelativeLayout or ScrollView. Subclasses of those and every other view, including other
        /// ViewGroups, get the three flags set directly.
        /// </summary>
        private void setContentClicable(ViewGroup view, bool Clickable)
        {
            int childCount = view.ChildCount;
            for (int i = 0; i < childCount; i++)
            {
                View child = view.GetChildAt(i);
                if (child.GetType() == typeof(LinearLayout) || child.GetType() == typeof(RelativeLayout) || child.GetType() == typeof(ScrollView))
                {
                    setContentClicable((ViewGroup)child, Clickable);
                }
                else
                {
                    child.Clickable = Clickable;
                    child.Focusable = Clickable;
                    child.FocusableInTouchMode = Clickable;
                }
            }
        }

        /// <summary>
        /// Reads the delivery request with the stored credentials, fills the header fields, resets
        /// the order area, then builds the spinner from the sales person's orders. Every exception
        /// is caught and shown as a short toast, so callers never see this fail.
        /// </summary>
        private async Task GetLeadData()
        {
            try
            {
                string userName = LocalData.prefs.GetString("userName", "");
                string userPass = LocalData.prefs.GetString("password", "");

                DataTable data = LeadClient.GetById(userName, userPass, DocId);
                
                if(data.Rows.Count > 0)
                {
                    DataRow r = data.Rows[0];
                    // The service sends "False" for a missing value. Each text field maps that to
                    // an empty string.
                    string customer = r["Customer"].ToString() != "False" ? r["Customer"].ToString() : string.Empty;
                    string updatedDate = r["UpdateDate"].ToString() != "False" ? r["UpdateDate"].ToString() : string.Empty;
                    string phone = r["Phone"].ToString() != "False" ? r["Phone"].ToString() : string.Empty;
                    string mobile = r["Mobile"].ToString() != "False" ? r["Mobile"].ToString() : string.Empty;
                    string customerName = r["CustomerName"].ToString() != "False" ? r["CustomerName"].ToString() : string.Empty;
                    // Kept so Accept can require this product among the order's lines.
                    productinLead = Ext.ToInt(r["ProductId"]);
                    string payway = r["PayWay"].ToString() != "False" ? r["PayWay"].ToString() : string.Empty;
                    intCustomerInOppt = Ext.ToInt(r["CustomerId"]);

                    txtDocNo.Text = $"{r["id"].ToString()} - {customer}";
                    txtphone.Text = $"{phone} - {mobile}";
                    txtcustomerName.Text = customerName;
                    txtPayWay.Text = payway;

                    btnSave.Visibility = ViewStates.Invisible;
                    lblitem.Text = lblserial.Text = string.Empty;
                    // Same reset as in the spinner and View handlers. Assigning txtDiscount last
                    // fires TxtDiscount_TextChanged, and when price and discount both read as zero
                    // the discount is not below the price, so the after-tax field becomes "00.00".
                    txtprice.Text = "0.00";
                    txtpriceAfterTax.Text = "0.00";
                    txtDiscount.Text = "0.00";

                    DataTable soData = null;

                    switch(src)
                    {
                        case "s":
                            soData = await QuotationClient.GetDraftBySalesPersonAsync(userName, userPass);
                            break;

                        case "i":
                            soData = await QuotationClient.GetSetUpBySalesPersonAsync(userName, userPass);
                            break;
                    }
                    
                    // With no orders returned, the previous dtso and spinner adapter stay in
                    // place.
                    if (soData != null && soData.Rows.Count > 0)
                    {
                        dtso = new DataTable();
                        dtso.Columns.Add("id");
                        dtso.Columns.Add("name");

                        // The blank row gives the spinner an empty first choice. Picking it yields
                        // an empty strSelDocNo, so soId stays 0 and both View and Save do nothing.
                        DataRow emptyRow = dtso.NewRow();
                        emptyRow["id"] = 0;
                        emptyRow["name"] = "";

                        dtso.Rows.Add(emptyRow);

                        // MissingSchemaAction.Add copies the order rows and adds any extra columns
                        // they carry. Only id and name are read later.
                        dtso.Merge(soData, true, MissingSchemaAction.Add);

                        // An empty name sorts before any text, so the blank row stays first.
                        // ToTable copies the rows in sorted order, which keeps spinner positions
                        // aligned with dtso rows.
                        dtso.DefaultView.Sort = "name";
                        dtso = dtso.DefaultView.ToTable();

                        var strOrders = new System.Collections.Generic.List<string>();

                        foreach (DataRow dr in dtso.Rows)
                        {
                            strOrders.Add(dr["name"].ToString());
                        }

                        var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, strOrders);
                        adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                        salesSpinner.Adapter = adapter;
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows a fixed prefix followed by the exception message.
                Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show();
            }
        }
        
        /// <summary>
        /// Repeats the OnCreate load each time the activity returns to the front, including right
        /// after OnCreate on first start. Each run refetches the request and rebuilds the spinner,
        /// which also clears any loaded order details.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            if (Intent.HasExtra("docNo"))
            {
                DocId = Intent.GetIntExtra("docNo", 0);

                if (DocId > 0)
                {
                    RunOnUiThread(() =>
                    {
                        ShowLoading(true);
                    });

                    await GetLeadData();

                    ShowLoading(false);
                    btnSave.Visibility = ViewStates.Invisible;
                }
            }
        }

        /// <summary>
        /// Recomputes the after-tax price from the untaxed price minus the discount, plus 5%. For
        /// example, price 200 and discount 50 give 150, tax 7.5 and 157.50; any discount of 200 or
        /// more gives "00.00".
        /// </summary>
        private void TxtDiscount_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal salePrice = Ext.ToDecimal(txtprice.Text.Trim());
            decimal discount = Ext.ToDecimal(txtDiscount.Text.Trim());

            if(discount < salePrice)
            {
                decimal discountedPrice = salePrice - discount;

                decimal tax = discountedPrice * 5 / 100;

                decimal priceAfterTax = discountedPrice + tax;

                // Math.Round defaults to banker's rounding, so a midpoint such as 10.125 becomes
                // 10.12.
                txtpriceAfterTax.Text = Math.Round(priceAfterTax, 2).ToString();
            }
            else
            {
                txtpriceAfterTax.Text = "00.00";
            }
        }

        /// <summary>
        /// Clears the order state first so a new pick never reuses old lines. The id is found by
        /// matching the trimmed text before the first "/" of the label against the same part of
        /// each dtso name, taking the first match; "SO5 / X" and "SO5/Y" both give "SO5".
        /// </summary>
        private void salesSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            soId = 0;
            btnSave.Visibility = ViewStates.Invisible;
            lblitem.Text = lblserial.Text = string.Empty;
            txtprice.Text = "0.00";
            txtpriceAfterTax.Text = "0.00";
            txtDiscount.Text = "0.00";

            if (dtso != null)
            {
                Spinner spinner = (Spinner)sender;
                strSelDocNo = spinner.GetItemAtPosition(e.Position).ToString().Split("/")[0].Trim();

                if (!string.IsNullOrEmpty(strSelDocNo))
                {
                    foreach (DataRow r in dtso.Rows)
                    {
                        if (r["name"].ToString().Split("/")[0].Trim().Equals(strSelDocNo))
                        {
                            soId = Ext.ToInt(r["id"]);
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Does nothing until a non-blank order is selected. On Yes, the matching accept method
        /// runs on a thread-pool task. Its continuation also runs off the UI thread, so it uses
        /// RunOnUiThread before reading the saveRslt and saveTost values that method left.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            if(soId > 0)
            {                
                AlertDialog _dialog = null;

                AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                dialog.SetTitle("تأكيد");
                dialog.SetMessage("هل تريد إنشاء الفاتورة؟");
                dialog.SetPositiveButton("نعم", delegate
                {
                    if (_dialog != null)
                        _dialog.Dismiss();

                    RunOnUiThread(() =>
                    {
                        ShowLoading(true);
                    });

                    switch (src)
                    {
                        case "s":
                            // On success this clears the overlay, hides save and starts
                            // MainActivity. On failure it shows saveTost, or a fixed fallback when
                            // saveTost is null or empty.
                            Task.Run(() => Accept()).ContinueWith((result) =>
                            {
                                RunOnUiThread(() =>
                                {
                                    if (saveRslt)
                                    {
                                        ShowLoading(false);
                                        Toast.MakeText(this, "تم إنشاء الفاتورة", ToastLength.Short).Show();
                                        btnSave.Visibility = ViewStates.Invisible;

                                        Intent i = new Intent(this, typeof(MainActivity));
                                        StartActivity(i);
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
                            break;

                        case "i":
                            // Same result handling as the draft branch, but fed by AcceptSetup.
                            Task.Run(() => AcceptSetup()).ContinueWith((result) =>
                            {
                                RunOnUiThread(() =>
                                {
                                    if (saveRslt)
                                    {
                                        ShowLoading(false);
                                        Toast.MakeText(this, "تم إنشاء الفاتورة", ToastLength.Short).Show();
                                        btnSave.Visibility = ViewStates.Invisible;

                                        Intent i = new Intent(this, typeof(MainActivity));
                                        StartActivity(i);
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
                            break;
                    }
                });

                dialog.SetNeutralButton("لا", delegate
                {
                });

                // _dialog is assigned only after the Yes handler exists. The handler captures the
                // variable, so it dismisses whatever Show returned.
                _dialog = dialog.Show();
            }
        }

        /// <summary>
        /// Runs GetDetails synchronously on the UI thread, then shows any error text GetDetails
        /// left in saveTost.
        /// </summary>
        private void BtnView_Click(object sender, EventArgs e)
        {
            btnSave.Visibility = ViewStates.Invisible;
            lblitem.Text = lblserial.Text = string.Empty;
            txtprice.Text = "0.00";
            txtpriceAfterTax.Text = "0.00";
            txtDiscount.Text = "0.00";

            if (soId > 0)
            {
                GetDetails();

                if (!string.IsNullOrEmpty(saveTost))
                    Toast.MakeText(this, saveTost, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Loads the chosen order. data[0] carries warehouseId, the untaxed and total amounts, and
        /// a JSON string of lines that is deserialized into dictionaries. The method fills lblitem,
        /// productIds, lblserial and intLotId and writes both amounts before showing save; an
        /// exception becomes saveTost and leaves save hidden.
        /// </summary>
        private void GetDetails()
        {
            saveTost = string.Empty;
            intLotId = 0;

            try
            {
                string userName = LocalData.prefs.GetString("userName", "");
                string userPass = LocalData.prefs.GetString("password", "");

                var data = QuotationClient.GetByIdDtl(userName, userPass, soId);

                if (data != null && data.Count > 0)
                {
                    var order = data[0];

                    whId = Ext.ToInt(order["warehouseId"]);
                    decimal amountUntax = Math.Round(Ext.ToDecimal(order["amountUntax"]), 2);
                    decimal amountTotal = Math.Round(Ext.ToDecimal(order["amountTotal"]), 2);

                    var lines = Serializer<System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>>>.Desrialize(order["lines"].ToString());

                    if (lines != null)
                    {
                        // Several lines are shown joined, e.g. "A + B", and all their product ids
                        // are kept in order. A single line takes the else branch; an empty list
                        // throws at lines[0] and ends in the catch.
                        if (lines.Count > 1)
                        {
                            var prodIds = new System.Collections.ArrayList();

                            var prods = new System.Collections.Generic.List<string>();

                            foreach (var r in lines)
                            {
                                string prodName = r["productName"].ToString() != "False" ? r["productName"].ToString() : string.Empty;
                                prods.Add(prodName);
                                prodIds.Add(Ext.ToInt(r["productId"]));
                            }

                            lblitem.Text = string.Join(" + ", prods);
                            productIds = (int[])prodIds.ToArray(typeof(int));
                        }
                        else
                        {
                            var r = lines[0];
                            string name = r["productName"].ToString() != "False" ? r["productName"].ToString() : string.Empty;

                            lblitem.Text = name;
                            productIds = new int[] { Ext.ToInt(r["productId"]) };
                        }

                        // Only the first line with a serial supplies the serial and lot (0 when
                        // the serial has none); the other lines are ignored.
                        if (lines.Any(s => s["serial"].ToString() != "False"))
                        {
                            var line = lines.Where(j => j["serial"].ToString() != "False").FirstOrDefault();

                            if (line != null)
                            {
                                lblserial.Text = line["serial"].ToString() != "False" ? line["serial"].ToString() : string.Empty;
                                intLotId = Ext.ToInt(line["lotId"]);
                            }
                        }

                        // These assignments leave txtDiscount alone, so the server total stays
                        // shown until the discount is edited and the handler recomputes it from
                        // the untaxed price.
                        txtprice.Text = amountUntax.ToString();
                        txtpriceAfterTax.Text = amountTotal.ToString();
                        btnSave.Visibility = ViewStates.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                saveTost = "حدث خطأ بالخادم **>" + ex.Message;
            }
        }

        /// <summary>
        /// GetDetails and both accept methods write these fields, and the button handlers read
        /// them. The accept methods write them from a worker thread.
        /// </summary>
        string saveTost = string.Empty;
        bool saveRslt = false;

        /// <summary>
        /// Checks the selection and calls the back office. Without a chosen order, a loaded request
        /// and a document number, nothing is sent; saveRslt stays false and saveTost stays null, so
        /// the caller shows its fallback text.
        /// </summary>
        private void Accept()
        {
            saveTost = null;
            saveRslt = false;
            string userName = LocalData.prefs.GetString("userName", "");
            string userPass = LocalData.prefs.GetString("password", "");

            try
            {
                if (soId > 0 && DocId > 0 && !string.IsNullOrEmpty(strSelDocNo))
                {
                    // The request's product must be one of the order's product ids loaded by
                    // GetDetails.
                    if (Array.IndexOf(productIds, productinLead) == -1)
                    {
                        saveTost = "خطأ .. المنتج في طلب التوصيل مختلف عنه في أمر البيع";
                        saveRslt = false;
                        return;
                    }

                    // The discount is read from the field at save time and sent as a double.
                    decimal disc = Ext.ToDecimal(txtDiscount.Text.Trim());

                    // A serial on screen without a lot id stops here, before any server call.
                    if (!string.IsNullOrEmpty(lblserial.Text.Trim()) && intLotId == 0)
                    {
                        saveTost = "خطأ .. رقم السيريال غير صحيح .. رجاء مراجعة قسم العمليات";
                        saveRslt = false;
                        return;
                    }

                    // A positive lot selects the overload that also sends intLotId.
                    if (intLotId > 0)
                    {
                        InvoiceClient.CreateInvoice(userName, userPass, whId, productIds, soId, strSelDocNo, DocId, intCustomerInOppt, intLotId, Convert.ToDouble(disc));
                    }
                    else
                    {
                        InvoiceClient.CreateInvoice(userName, userPass, whId, productIds, soId, strSelDocNo, DocId, intCustomerInOppt, Convert.ToDouble(disc));
                    }

                    // Success here only means CreateInvoice returned without throwing.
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
        /// Setup path with no product or serial checks. Its call sends neither the warehouse, the
        /// product ids nor a lot, only the order, document number, request, customer and discount.
        /// </summary>
        private void AcceptSetup()
        {
            try
            {
                string userName = LocalData.prefs.GetString("userName", "");
                string userPass = LocalData.prefs.GetString("password", "");

                if (soId > 0 && DocId > 0 && !string.IsNullOrEmpty(strSelDocNo))
                {
                    decimal disc = Ext.ToDecimal(txtDiscount.Text.Trim());
                    InvoiceClient.CreateInvoiceSetup(userName, userPass, soId, strSelDocNo, DocId, intCustomerInOppt, Convert.ToDouble(disc));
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
        /// Closes this activity when the menu icon is tapped.
        /// </summary>
        private void MenuIconImageView_Click(object sender, EventArgs e)
        {
            Finish();
        }
    }
}
