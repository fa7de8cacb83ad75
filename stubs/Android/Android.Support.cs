// Stand-in for the support library v4 bindings the app uses (SwipeRefreshLayout, NotificationCompat).
using System;
using Android.App;
using Android.Content;
using Android.Host;
using Android.Views;

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;
        internal void PerformRefresh() { Refreshing = true; Refresh?.Invoke(this, EventArgs.Empty); }
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context, string channelId) { }
            /// <summary>
            /// The icon is ignored here, and so is the vibrate pattern further down, while Android
            /// shows the icon and uses the pattern.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetVibrate(long[] pattern) => this;
            public Notification Build() => new Notification { Title = n.Title, Text = n.Text, AutoCancel = n.AutoCancel, ContentIntent = n.ContentIntent };
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        readonly Context context;
        NotificationManagerCompat(Context context) { this.context = context; }
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(context);
        public void Notify(int id, Notification notification) => Device.Notify(id, notification, context);
    }
}
