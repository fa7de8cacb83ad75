// Stand-in for the small Android namespaces the app touches: Net, Util, Graphics, Text.
using System;
using System.Text.RegularExpressions;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Returns a fixed 0 and writes to the device log, where Android's Log.d writes to logcat.
        /// </summary>
        public static int Debug(string tag, string msg) { Android.Host.Device.AddLog("D/" + tag + ": " + msg); return 0; }
    }
}

namespace Android.Graphics
{
    public class Point : Java.Lang.Object
    {
        public int X, Y;
    }
}

namespace Android.Text
{
    public enum FromHtmlOptions { ModeLegacy = 0 }

    public interface ISpanned : Java.Lang.ICharSequence { }

    public static class Html
    {
        class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string text;
            public Spanned(string text) { this.text = text; }
            public override string ToString() => text;
        }

        // The text without tags, <br> and block ends as line breaks, entities decoded.
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            string s = Regex.Replace(source ?? "", @"\s+", " ");
            s = Regex.Replace(s, @"<br\s*/?>|</(p|div|h\d|li)\s*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<[^>]*>", "");
            s = System.Net.WebUtility.HtmlDecode(s);
            // Gives plain text with no style spans, unlike Android's Html.fromHtml.
            return new Spanned(Regex.Replace(s, @" *\n *", "\n").Trim());
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }
        public string Text { get; }
    }
}
