// Stand-in for Android.App: activities, application, services, dialogs, notifications, manifest attributes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public class Service : Context { }

    public class Activity : Context
    {
        internal View Content;
        internal bool Finishing, TouchDelivered;
        internal readonly HashSet<View> ContextMenuViews = new HashSet<View>();

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public IWindowManager WindowManager => Display.Manager;
        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        internal void PerformCreate() => OnCreate(null);
        internal void PerformResume() => OnResume();

        public virtual void OnBackPressed() => Finish();
        public void Finish() { if (!Finishing) { Finishing = true; Device.PostFinish(this); } }

        public void SetContentView(int layoutResID) => Content = LayoutInflater.Inflate(layoutResID, null);
        public T FindViewById<T>(int id) where T : View => (T)Content?.FindViewById(id);
        /// <summary>
        /// Always returns true and has no effect, whereas Android applies the feature and throws if
        /// content was already added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        // As on Android: runs at once on the UI thread, else is posted to it.
        public void RunOnUiThread(Action action) { if (Device.OnUiThread) action(); else Device.PostUi(action, this); }

        /// <summary>
        /// requestCode is dropped and the activity starts as it would through StartActivity, so no
        /// result ever comes back; Android delivers one to the caller's OnActivityResult.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);
        public void RegisterForContextMenu(View view) => ContextMenuViews.Add(view);
        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        // The base hands the touch to the view under the finger (the device's pending target).
        public virtual bool DispatchTouchEvent(MotionEvent ev)
        {
            // Returns true for every event and only records an Up; unlike Android's base, it does
            // not pass the event down to the views.
            if (ev.Action == MotionEventActions.Up) TouchDelivered = true;
            return true;
        }
    }

    public class AlertDialog : Java.Lang.Object
    {
        internal string Title, Message, PositiveText, NeutralText;
        internal EventHandler<DialogClickEventArgs> Positive, Neutral;

        public void Dismiss() => Device.DismissDialog(this);

        public class Builder : Java.Lang.Object
        {
            AlertDialog d = new AlertDialog();
            public Builder(Context context) { }
            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.PositiveText = text; d.Positive = handler; return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { d.NeutralText = text; d.Neutral = handler; return this; }
            public AlertDialog Show()
            {
                var shown = (AlertDialog)d.MemberwiseClone();
                Device.ShowDialog(shown);
                return shown;
            }
        }
    }

    [Flags] public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x08000000 }

    // As on Android: while one for the same activity, action, data and request code is live, it is
    // handed out again, keeping its old extras unless UpdateCurrent; a OneShot one ends when sent.
    public class PendingIntent : Java.Lang.Object
    {
        static readonly Dictionary<string, PendingIntent> live = new Dictionary<string, PendingIntent>();
        internal Intent Intent;
        string key;
        bool oneShot;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            string key = $"{Device.Generation}|{intent.Component}|{intent.Action}|{intent.Data}|{requestCode}";
            lock (live)
            {
                if (!live.TryGetValue(key, out var p))
                    live[key] = p = new PendingIntent { Intent = intent, key = key, oneShot = (flags & PendingIntentFlags.OneShot) != 0 };
                else if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                    p.Intent = intent;
                return p;
            }
        }

        internal Intent Send()
        {
            if (oneShot) lock (live) live.Remove(key);
            return Intent;
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal int Id;
        internal string Title, Text;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;
    }

    public enum NotificationImportance { High = 4 }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// name and importance are dropped here, whereas Android keeps both and uses the
        /// importance.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
        internal string Id;
        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal readonly List<NotificationChannel> Channels = new List<NotificationChannel>();
        /// <summary>
        /// A repeated id adds another entry here, whereas Android treats it as the same channel.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { lock (Channels) Channels.Add(channel); }
    }
}
