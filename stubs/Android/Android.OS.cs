// Stand-in for Android.OS (Bundle, Build), written from the app's calls.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values;
        internal Bundle(IDictionary<string, object> values) { Values = new Dictionary<string, object>(values); }
        public ICollection<string> KeySet() => Values.Keys;
        public object Get(string key) => Values.TryGetValue(key, out var v) ? v : null;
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
