/*
 * Shows one delivery request, loaded by its "docNo" extra through LeadClient.GetByIdAsync, and
 * lets the user either continue to billing or postpone it with a reason and notes. OnCreate first
 * loads the request into dtOpp, then loads the agent actions into dtActions for the spinner, and
 * only then calls loadData to fill the labels. This order matters because loadData can select the
 * stored AgentActionId in the spinner only when dtActions is already filled. The postponed check
 * box switches between the bill button and the postpone controls, and saving sends status 3 plus a
 * message and then closes. OnResume redraws from the cached dtOpp without fetching it again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidGesture.Classes;
using Android.Net;
using System.Data;
using Com.Wang.Avi;

namespace AndroidGesture
{
    [Activity(Label = "ConfirmDeliveryRequestDetails")]
    public class ConfirmDeliveryRequestDetails : Activity
    {
        TextView lblDRNo, lblItem, lblPrice, lblClient, lblPhone1, lblPhone2, lblCountryCity, lblAddress, lnkMap
            , lblDeliverNotes, lblDeliveryman;
        CheckBox cbxPostponed;
        EditText txtnotes;
        Spinner actionsSpinner;
        TextView lblag;
        ImageView btnSave;
        Button btnComments, btnBill;
        ImageView menuIconImageView;
        int userId = LocalData.prefs.GetInt("userId", 0);
        /// <summary>
        /// Document number from the "docNo" extra. While it is 0, both OnCreate and OnResume skip
        /// loading.
        /// </summary>
        int DocId;
        /// <summary>
        /// Set by loadData from the "website" column. It is empty when that column is missing,
        /// which also leaves lnkMap disabled.
        /// </summary>
        string mapUrl;
        DataTable dtActions;
        /// <summary>
        /// Id of the action chosen in the spinner, read from dtActions at the same position and
        /// sent with the postpone status on save.
        /// </summary>
        int actionId;
        private AVLoadingIndicatorView avi;
        private FrameLayout loadingLayout;
        private RelativeLayout otherLayout;
        private bool isShowLoading;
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
        /// <summary>
        /// Declared async void so it can await the server calls. Exceptions from the awaited calls
        /// reach the catch below and are toasted.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Window.RequestFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.ConfirmDeliveryRequestDetails);

            var ci = new System.Globalization.CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;


            avi = FindViewById<AVLoadingIndicatorView>(Resource.Id.avi);
            loadingLayout = FindViewById<FrameLayout>(Resource.Id.loadingLayout);
            otherLayout = FindViewById<RelativeLayout>(Resource.Id.otherLayout);

            lblDRNo = FindViewById<TextView>(Resource.Id.lblInvoiceNo);
            lblItem = FindViewById<TextView>(Resource.Id.lblDate);
            lblPrice = FindViewById<TextView>(Resource.Id.lblPrice);
            lblClient = FindViewById<TextView>(Resource.Id.lblName);
            lblPhone1 = FindViewById<TextView>(Resource.Id.lblPhone1);
            lblPhone2 = FindViewById<TextView>(Resource.Id.lblPhone2);
            lblCountryCity = FindViewById<TextView>(Resource.Id.lblCountryCity);
            lblAddress = FindViewById<TextView>(Resource.Id.lblAddress);
            lnkMap = FindViewById<TextView>(Resource.Id.lnkMap);
            lblDeliverNotes = FindViewById<TextView>(Resource.Id.lblDeliverNotes);
            lblDeliveryman = FindViewById<TextView>(Resource.Id.lblDeliveryman);

            cbxPostponed = FindViewById<CheckBox>(Resource.Id.cbxPostponed);
            actionsSpinner = FindViewById<Spinner>(Resource.Id.actionsSpinner);
            lblag = FindViewById<TextView>(Resource.Id.lblag);
            txtnotes = FindViewById<EditText>(Resource.Id.txtnotes);

            btnSave = FindViewById<ImageView>(Resource.Id.btnSave);
            btnSave.Click += BtnSave_Click;
            btnComments = FindViewById<Button>(Resource.Id.btnComments);
            btnComments.Click += BtnComments_Click;
            btnBill = FindViewById<Button>(Resource.Id.btnBill);
            btnBill.Click += BtnBill_Click;
            cbxPostponed.CheckedChange += CbxPostponed_CheckedChange;

            menuIconImageView = FindViewById<ImageView>(Resource.Id.menu_icon);
            menuIconImageView.Click += MenuIconImageView_Click;
            actionsSpinner.ItemSelected += ActionsSpinner_ItemSelected;
            try
            {
                // Loads only when "docNo" is present and positive; otherwise the labels stay as
                // laid out.
                if (this.Intent.HasExtra("docNo"))
                {
                    DocId = this.Intent.GetIntExtra("docNo", 0);
                    if (DocId > 0)
                    {
                        loadingLayout.Visibility = ViewStates.Visible;
                        RunOnUiThread(() =>
                        {
                            ShowLoading(true);
                        });
                        await GetDRbyDocNo();
                        // dtActions must be filled before loadData runs, so that loadData can
                        // select the saved action in the spinner.
                        if (dtOpp != null && dtOpp.Rows.Count > 0)
                        {
                            var UserName = LocalData.prefs.GetString("userName", "");
                            var Password = LocalData.prefs.GetString("password", "");
                            dtActions = await LeadClient.GetAgentActionsAsync(UserName, Password);
                            if (dtActions != null && dtActions.Rows.Count > 0)
                            {
                                var modelItems = new List<string>();
                                foreach (DataRow row in dtActions.Rows)
                                {
                                    // Spinner entries follow the row order of dtActions, so a
                                    // spinner position is also a row index there.
                                    modelItems.Add(row["name"].ToString());
                                }
                                var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, modelItems);
                                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                                actionsSpinner.Adapter = adapter;
                            }
                            loadData(dtOpp);
                        }
                        ShowLoading(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// The position indexes dtActions directly. For example, picking the third entry reads the
        /// "id" of dtActions.Rows[2].
        /// </summary>
        private void ActionsSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            actionId = dtActions.Rows[e.Position]["id"].ToInt();
        }

        /// <summary>
        /// Requires non-blank notes after trimming before asking for confirmation. The catch here
        /// covers only building and showing the dialog, because the button callback runs later when
        /// the user taps it.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(txtnotes.Text.Trim()))
                {
                    var alt = new AlertDialog.Builder(this);
                    alt.SetTitle("تأكيد");
                    alt.SetMessage("هل تريد الحفظ؟");
                    alt.SetPositiveButton("نعم", (c, ev) =>
                    {
                        var UserName = LocalData.prefs.GetString("userName", "");
                        var Password = LocalData.prefs.GetString("password", "");
                        // 3 is also the deliveryActionId value for which loadData ticks the
                        // postponed box. The notes are then posted as a message on the "crm.lead"
                        // record DocId.
                        LeadClient.UpdateStatus(UserName, Password, DocId, 3, actionId);
                        MessageClient.Create(UserName, Password, "crm.lead", DocId, "تاجيل طلب التوصيل", txtnotes.Text.Trim());
                        Toast.MakeText(this, "تم الحفظ", ToastLength.Short).Show();
                        btnSave.Visibility = ViewStates.Invisible;
                        Finish();
                    });
                    alt.SetNeutralButton("لا", (c, ev) =>
                    {
                    });
                    alt.Show();
                }
                else
                {
                    Toast.MakeText(this, "أدخل ملاحظات التأجيل", ToastLength.Short).Show();
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show();
            }
        }

        private void CbxPostponed_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Checked shows the spinner, its label, the notes and save, and hides bill; unchecked
            // does the reverse. loadData applies the same rule directly.
            actionsSpinner.Visibility = lblag.Visibility = txtnotes.Visibility = e.IsChecked ? ViewStates.Visible : ViewStates.Invisible;
            btnBill.Visibility = e.IsChecked ? ViewStates.Invisible : ViewStates.Visible;
            btnSave.Visibility = e.IsChecked ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// Forwards this activity's own "src" extra to SalesInvoice. Finish runs right after, so
        /// this activity does not wait for a result.
        /// </summary>
        private void BtnBill_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(SalesInvoice));
            intent.PutExtra("docNo", DocId);
            intent.PutExtra("src", this.Intent.GetStringExtra("src"));
            StartActivityForResult(intent, 0);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Redraws from the cached dtOpp without another server call, and only after a DocId
            // has been read.
            if (DocId > 0)
            {

                RunOnUiThread(() =>
                {
                    ShowLoading(true);
                });
                if (dtOpp != null && dtOpp.Rows.Count > 0)
                {
                    // loadData puts back the stored lead; what the user entered to postpone it stays.
                    bool postponed = cbxPostponed.Checked;
                    string notes = txtnotes.Text;
                    int reason = actionsSpinner.SelectedItemPosition;
                    loadData(dtOpp);
                    cbxPostponed.Checked = postponed;
                    txtnotes.Text = notes;
                    actionsSpinner.SetSelection(reason);
                }
                ShowLoading(false);
            }
        }

        private void BtnComments_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(DeliveryRequestComments));
            intent.PutExtra("docNo", DocId);
            StartActivityForResult(intent, 0);
            Finish();
        }
        /// <summary>
        /// Rows returned by GetByIdAsync for DocId; loadData reads only the first. It is written by
        /// GetDRbyDocNo and read by OnCreate and OnResume.
        /// </summary>
        DataTable dtOpp;
        private async Task GetDRbyDocNo()
        {
            var UserName = LocalData.prefs.GetString("userName", "");
            var Password = LocalData.prefs.GetString("password", "");
            var dt = await LeadClient.GetByIdAsync(UserName, Password, DocId);
            dtOpp = dt;
        }
        /// <summary>
        /// Precondition: dt has at least one row, which both callers check first. It fills every
        /// label, sets the postponed state and its controls, selects the stored action and wires
        /// the map link.
        /// </summary>
        private void loadData(DataTable dt)
        {
            mapUrl = string.Empty;
            DataRow dr = dt.Rows[0];

            // A column whose text is "False" is shown as empty. The same pattern repeats for each
            // text column below.
            string customer = dr["Customer"].ToString() != "False" ? dr["Customer"].ToString() : string.Empty;

            string date = dr["UpdateDate"].ToString() != "False" ? dr["UpdateDate"].ToString() : string.Empty;
            string phoneNo = dr["Phone"].ToString() != "False" ? dr["Phone"].ToString() : string.Empty;
            string mobileNo = dr["Mobile"].ToString() != "False" ? dr["Mobile"].ToString() : string.Empty;
            string country = dr["Country"].ToString() != "False" ? dr["Country"].ToString() : string.Empty;
            string city = dr["City"].ToString() != "False" ? dr["City"].ToString() : string.Empty;
            string street = dr["Street"].ToString() != "False" ? dr["Street"].ToString() : string.Empty;
            string add = dr["Street2"].ToString() != "False" ? dr["Street2"].ToString() : string.Empty;
            // gps and notes both read "Description": it appears under delivery notes and also
            // prefills txtnotes.
            string gps = dr["Description"].ToString() != "False" ? dr["Description"].ToString() : string.Empty;
            string item = dr["Product"].ToString() != "False" ? dr["Product"].ToString() : string.Empty;
            string payway = dr["PayWay"].ToString() != "False" ? dr["PayWay"].ToString() : string.Empty;
            string url = dr["website"].ToString() != "False" ? dr["website"].ToString() : string.Empty;
            int action = dr["deliveryActionId"].ToInt();
            int actionid = dr["AgentActionId"].ToInt();
            string notes = dr["Description"].ToString() != "False" ? dr["Description"].ToString() : string.Empty;
            lblDRNo.Text = "رقم الطلب : " + dr["id"].ToString();
            // Rounded to 2 places with midpoint-to-even rounding. For example, 19.999 shows as
            // 20.00 and 12.345 shows as 12.34.
            lblPrice.Text = "السعر : " + Math.Round(dr["ExpectedRevenue"].ToDecimal(), 2);
            lblClient.Text = "أسم العميل : " + customer;
            lblPhone1.Text = "هاتف1 : " + mobileNo;
            lblPhone2.Text = "هاتف2 : " + phoneNo;
            // City comes first, then country, separated by " - ".
            lblCountryCity.Text = "الدولة/المدينة : " + $"{city} - {country}";
            lblAddress.Text = "العنوان : " + street + ' ' + add;
            lblDeliverNotes.Text = "ملاحظات التسليم : " + gps;
            lblItem.Text = "الصنف : " + item;
            lblDeliveryman.Text = "طريقة الدفع : " + payway;
            // The handler is detached so that setting Checked in code does not raise it; the
            // visibility lines below apply the same rule themselves.
            cbxPostponed.CheckedChange -= CbxPostponed_CheckedChange;
            cbxPostponed.Checked = action == 3;
            cbxPostponed.CheckedChange += CbxPostponed_CheckedChange;
            actionsSpinner.Visibility = lblag.Visibility = txtnotes.Visibility = cbxPostponed.Checked ? ViewStates.Visible : ViewStates.Invisible;
            btnBill.Visibility = cbxPostponed.Checked ? ViewStates.Invisible : ViewStates.Visible;
            btnSave.Visibility = cbxPostponed.Checked ? ViewStates.Visible : ViewStates.Invisible;
            txtnotes.Text = notes;
            if (dtActions != null && dtActions.Rows.Count > 0)
            {
                // Linear search for the row whose id equals the stored AgentActionId. If no row
                // matches, the spinner keeps its current selection.
                for (int i = 0; i < dtActions.Rows.Count; i++)
                {
                    if (dtActions.Rows[i]["id"].ToInt() == actionid)
                    {
                        actionsSpinner.SetSelection(i);
                        break;
                    }
                }
            }
            // Disabled by default and enabled only when a website URL exists.
            lnkMap.Enabled = false;
            if (!string.IsNullOrEmpty(url))
            {
                mapUrl = url;
                lnkMap.Enabled = true;
                // Removing before adding keeps a single subscription when loadData runs again from
                // OnResume.
                lnkMap.Click -= LnkMap_Click;
                lnkMap.Click += LnkMap_Click;
            }
        }

        private void LnkMap_Click(object sender, EventArgs e)
        {
            // Opens mapUrl with whichever app handles ACTION_VIEW for that URI.
            var uri = Android.Net.Uri.Parse(mapUrl);
            var intent = new Intent(Intent.ActionView, uri);
            this.StartActivity(intent);
        }

        private void MenuIconImageView_Click(object sender, EventArgs e)
        {
            Finish();
        }
    }
}
