// Stand-in for the Firebase Iid and Messaging bindings: the token lives in the device's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Host;

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }

    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        // Made once per device data folder and kept in it.
        public string Token
        {
            get
            {
                lock (this)
                {
                    string file = Path.Combine(Device.DataDir, "firebase_token");
                    if (File.Exists(file)) return File.ReadAllText(file).Trim();
                    // Firebase servers issue the real token, but this stub makes one locally from
                    // a GUID and stores it in the data folder.
                    string token = "fcm-" + Guid.NewGuid().ToString("N");
                    File.WriteAllText(file, token);
                    return token;
                }
            }
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;
        internal RemoteMessage(string from, IDictionary<string, string> data, string title, string body)
        {
            From = from; Data = data; notification = new Notification { Title = title, Body = body };
        }
        public string From { get; }
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public string Title { get; internal set; }
            public string Body { get; internal set; }
        }
    }
}
