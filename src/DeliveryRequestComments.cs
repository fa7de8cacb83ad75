/*
 * Shows the message thread attached to one document, given by the "docNo" intent extra, and lets
 * the user post a new comment to it. GetData runs synchronously on the UI thread: it clears the
 * list, fetches the messages for DocId and binds them if any exist. Posting a comment calls
 * MessageClient.Create and then reloads, and OnResume also reloads whenever DocId is set.
 */
using System;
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
using Android.Text;

namespace AndroidGesture
{
    [Activity(Label = "DeliveryRequestComments")]
    public class DeliveryRequestComments : Activity
    {
        ListView listViewDR;

        int userId = LocalData.prefs.GetInt("userId", 0);
        System.Collections.Generic.List<TableReport> tableItems;
        ImageView menuIconImageView;

        EditText txtComment;
        Button btnAddComment;

        /// <summary>
        /// Document id from the intent; it stays 0 when the extra is missing, and then no load
        /// happens.
        /// </summary>
        int DocId;

        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.DeliveryRequestComments);


            CultureInfo ci = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;


            listViewDR = FindViewById<ListView>(Resource.Id.listViewDR);
            
            menuIconImageView = FindViewById<ImageView>(Resource.Id.menuIconImageView);
            menuIconImageView.Click += MenuIconImageView_Click;


            txtComment = FindViewById<EditText>(Resource.Id.txtComment);
            btnAddComment = FindViewById<Button>(Resource.Id.btnAddComment);
            btnAddComment.Click += BtnAddComment_Click;

            txtComment.Text = string.Empty;


            if (Intent.HasExtra("docNo"))
            {
                DocId = Intent.GetIntExtra("docNo", 0);

                // Ids of zero or below are not queried.
                if (DocId > 0)
                {
                    this.GetData();
                }
            }
        }

        private void BtnAddComment_Click(object sender, EventArgs e)
        {
            try
            {
                // Blank or whitespace-only input is ignored.
                if(!string.IsNullOrEmpty(txtComment.Text.Trim()))
                {
                    string comment = txtComment.Text.Trim();
                    string userLogin = LocalData.prefs.GetString("userName", "");
                    string password = LocalData.prefs.GetString("password", "");

                    // The comment is attached to the "crm.lead" record DocId, with a fixed subject
                    // line.
                    MessageClient.Create(userLogin, password, "crm.lead", DocId, "تعليق من تطبيق الموبايل", comment);

                    txtComment.Text = string.Empty;

                    // The reload shows the new comment; any exception from Create or from the
                    // reload becomes a toast.
                    this.GetData();
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// OnResume runs after OnCreate as well as when returning to the screen, so the thread is
        /// reloaded each time the activity comes to the front.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (DocId > 0)
            {
                this.GetData();
            }
        }

        public void GetData()
        {
            try
            {
                tableItems = new System.Collections.Generic.List<TableReport>();
                // The adapter is cleared first, so an empty result or a failure leaves the list
                // empty rather than showing stale messages.
                listViewDR.Adapter = null;

                string userLogin = LocalData.prefs.GetString("userName", "");
                string password = LocalData.prefs.GetString("password", "");


                DataTable dt = MessageClient.GetByDoc(userLogin, password, DocId);

                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Html.FromHtml turns the HTML body into styled text. Concatenating it
                        // with a string calls ToString, which keeps only the plain text, and null
                        // is passed as the fourth field.
                        tableItems.Add(new TableReport(" التاريخ  :  " + row["Date"].ToString(), 
                            " المستخدم : " + row["Author"].ToString(), " التعليق : " + Html.FromHtml(row["Body"].ToString(), FromHtmlOptions.ModeLegacy) , null));
                    }

                    listViewDR.Adapter = new ReportsAdapter(this, tableItems);
                }
            }
            catch(Exception ex)
            {
                // Every failure, including a parse or binding error, is reported as a connectivity
                // message with the exception text.
                Toast.MakeText(this, "تأكد من الإتصال بالإنترنت **>" + ex.Message, ToastLength.Short).Show();
            }
        }

        private void MenuIconImageView_Click(object sender, EventArgs e)
        {
            this.Finish();
        }

    }
}
