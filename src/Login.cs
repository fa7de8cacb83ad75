/*
 * Launch screen that signs the user in and opens MainActivity. On creation it copies an incoming
 * "docNo" extra and, when stored preferences already hold a positive userId, re-authenticates with
 * the saved username and password without user input. Manual login validates the fields, asks
 * MyFirebaseIIDService for a token when UserClient.fbtoken is empty, then uses the same CheckPass
 * path. A successful check saves the user's id, name and credentials to preferences and forwards
 * docNo to MainActivity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidGesture.Classes;
using Com.Wang.Avi;

namespace AndroidGesture
{
    [Activity(Label = "Solravia SalesMen", Icon = "@drawable/solraviaLogo", MainLauncher = true)]
    public class Login : Activity
    {
        private EditText userName;
        private EditText pass;
        /// <summary>
        /// Order id taken from the launch extras; passed on only when positive.
        /// </summary>
        int docid;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.login);
                System.Globalization.CultureInfo current = new System.Globalization.CultureInfo("en-US");
                    System.Threading.Thread.CurrentThread.CurrentCulture = current;
                System.Threading.Thread.CurrentThread.CurrentUICulture = current;
                Button loginButton = FindViewById<Button>(Resource.Id.btnLogin);
                loginButton.Click += Login_Click;
                userName = FindViewById<EditText>(Resource.Id.txtUserName);
                pass = FindViewById<EditText>(Resource.Id.txtUserPassword);

                // Every extra is turned into a string, so a "docNo" sent as an int or as text both
                // reach int.Parse; a non-numeric value throws and ends in the catch toast.
                if (Intent.Extras != null)
                {
                    Android.OS.Bundle extras = Intent.Extras;
                    ICollection<string> keys = extras.KeySet();
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    foreach (string key in keys)
                    {
                        System.Object value = extras.Get(key);
                        dic.Add(key, value?.ToString());
                    }
                    if (dic.TryGetValue("docNo", out string docNo) && docNo != null)
                        docid = int.Parse(docNo);
                }
                // A positive stored userId means an earlier login succeeded, so the saved
                // credentials are checked again right away.
                int userID = LocalData.prefs.GetInt("userId", 0);
                if (userID > 0)
                {
                    string userName = LocalData.prefs.GetString("userName", "");
                    string password = LocalData.prefs.GetString("password", "");

                    CheckPass(userName, password);
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show();
            }
        }
        /// <summary>
        /// Empty override: the back key does nothing on this screen.
        /// </summary>
        public override void OnBackPressed()
        {
            //Don't need to do anything here.
        }
        private void Login_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(userName.Text.Trim()))
            {
                Toast.MakeText(this, "أدخل إسم المستخدم", ToastLength.Short).Show();
                return;
            }
            if (string.IsNullOrEmpty(pass.Text.Trim()))
            {
                Toast.MakeText(this, "أدخل كلمة المرور ", ToastLength.Short).Show();
                return;
            }

            // Requests a token only when none is held yet, before authenticating.
            if (string.IsNullOrEmpty(UserClient.fbtoken))
            {
                new MyFirebaseIIDService().OnTokenRefresh();
            }
            CheckPass(userName.Text.Trim(), pass.Text.Trim());
        }
        /// <summary>
        /// Row 0 of the result holds the user id in column 0 and the person name in column 1; a
        /// positive id counts as success.
        /// </summary>
        public void CheckPass(string username, string password)
        {
            try
            {
                DataTable authResult = UserClient.Authenticate(username, password);
                if (authResult != null)
                {
                    if (authResult.Rows.Count > 0)
                    {
                        if (int.Parse(authResult.Rows[0][0].ToString()) > 0)
                        {
                            var prefs = LocalData.prefs.Edit();
                            prefs.PutInt("userId", Ext.ToInt(authResult.Rows[0][0]));
                            prefs.PutString("PersonName", authResult.Rows[0][1].ToString());
                            prefs.PutString("userName", username);
                            prefs.PutString("password", password);
                            // Apply writes the preferences asynchronously; other screens read
                            // "userName" and "password" from them for their requests.
                            prefs.Apply();
                            Intent activity = new Intent(this, typeof(MainActivity));
                            if (docid > 0)
                            {
                                // Forwarded as an int under the same key that InstallInvoice reads
                                // with GetIntExtra.
                                activity.PutExtra("docNo", docid);
                            }
                            StartActivity(activity);
                        }
                    }
                    else
                    {
                        // Shown when the result has no rows, the same message as for a null
                        // result.
                        Toast.MakeText(this, "خطأ فى إسم المستخدم أو كلمة المرور", ToastLength.Short).Show();
                    }
                }
                else
                {
                    Toast.MakeText(this, "خطأ فى إسم المستخدم أو كلمة المرور", ToastLength.Short).Show();
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(this, "حدث خطأ بالخادم **>" + ex.Message, ToastLength.Short).Show();
            }
        }
    }
}
