// Stand-in for Android.OS (Bundle, Build, the main looper's Handler), written from the app's calls.
using System;
using System.Collections.Generic;
using Android.Host;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values;
        internal Bundle(IDictionary<string, object> values) { Values = new Dictionary<string, object>(values); }
        public ICollection<string> KeySet() => Values.Keys;
        public object Get(string key) => Values.TryGetValue(key, out var v) ? v : null;
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    // Posts to the UI thread (the only looper here).
    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { }
        public bool Post(Action action) { Device.PostUi(action, null); return true; }
    }

    public enum BuildVersionCodes { O = 26 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
        }
    }
}
