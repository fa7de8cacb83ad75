// Stand-in for Android.Content (+ .PM, .Res): contexts, intents, shared preferences, resources, package info.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Host;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags] public enum ActivityFlags { ClearTop = 0x04000000 }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        internal readonly int Generation = Device.Generation;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public Res.Resources Resources => Res.Resources.Instance;
        public PM.PackageManager PackageManager => PM.PackageManager.Instance;
        public string PackageName => Device.Manifest.Package;
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
        /// <summary>
        /// Gives null for every name except NotificationService, whereas Android returns a service
        /// for each system service name it supports.
        /// </summary>
        public object GetSystemService(string name) => name == NotificationService ? Device.NotificationManager : null;
        public virtual void StartActivity(Intent intent) => Device.PostStart(intent, this);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        internal readonly Type Component;
        internal ActivityFlags Flags;
        internal readonly Dictionary<string, object> ExtraValues = new Dictionary<string, object>();

        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public OS.Bundle Extras => ExtraValues.Count == 0 ? null : new OS.Bundle(ExtraValues);

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, int value) { ExtraValues[name] = value; return this; }
        public Intent PutExtra(string name, string value) { ExtraValues[name] = value; return this; }
        public bool HasExtra(string name) => ExtraValues.ContainsKey(name);
        public string GetStringExtra(string name) => ExtraValues.TryGetValue(name, out var v) ? v as string : null;
        public int GetIntExtra(string name, int defaultValue) => ExtraValues.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }

    // One object per name for the process; its file lives in <data>/shared_prefs/<name>.xml.
    // A new boot reloads every existing object from the new data folder.
    sealed class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> all = new Dictionary<string, SharedPreferences>();
        readonly string name;
        Dictionary<string, object> values = new Dictionary<string, object>();

        SharedPreferences(string name) { this.name = name; }

        internal static SharedPreferences Get(string name)
        {
            lock (all)
            {
                if (!all.TryGetValue(name, out var p)) { all[name] = p = new SharedPreferences(name); p.Load(); }
                return p;
            }
        }

        internal static void ReloadAll() { lock (all) foreach (var p in all.Values) p.Load(); }

        string FilePath => Path.Combine(Device.DataDir, "shared_prefs", name + ".xml");

        void Load()
        {
            var v = new Dictionary<string, object>();
            if (File.Exists(FilePath))
                foreach (var e in XDocument.Load(FilePath).Root.Elements())
                    v[(string)e.Attribute("name")] = e.Name.LocalName == "int" ? (object)(int)e.Attribute("value") : e.Value;
            lock (this) values = v;
        }

        public int GetInt(string key, int defValue) { lock (this) return values.TryGetValue(key, out var v) ? (int)v : defValue; }
        public string GetString(string key, string defValue) { lock (this) return values.TryGetValue(key, out var v) ? (string)v : defValue; }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            public Editor(SharedPreferences prefs) { this.prefs = prefs; }
            public ISharedPreferencesEditor PutInt(string key, int value) { changes[key] = value; return this; }
            /// <summary>
            /// A null value is stored as a key holding null. It reads back as null rather than
            /// defValue, and as an empty string after a reload; Android's putString with null
            /// removes the key instead.
            /// </summary>
            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            /// <summary>
            /// Updates memory and writes the file synchronously on the calling thread, whereas
            /// Android's apply updates memory at once and writes to disk in the background.
            /// </summary>
            public void Apply()
            {
                lock (prefs)
                {
                    foreach (var c in changes) prefs.values[c.Key] = c.Value;
                    var doc = new XElement("map", prefs.values.Select(p => p.Value is int i
                        ? new XElement("int", new XAttribute("name", p.Key), new XAttribute("value", i))
                        : new XElement("string", new XAttribute("name", p.Key), p.Value)));
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.FilePath));
                    doc.Save(prefs.FilePath);
                }
            }
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        /// <summary>
        /// An unknown id throws InvalidOperationException here, where Android throws
        /// Resources.NotFoundException.
        /// </summary>
        public string GetString(int id) =>
            Device.StringValue(Device.ResourceName("String", id)) ?? throw new InvalidOperationException($"String resource ID #0x{id:x} not found");
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { None = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public int VersionCode { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var m = Device.Manifest;
            // Android throws PackageManager.NameNotFoundException; here it is an
            // InvalidOperationException that carries that name in its message.
            if (packageName != m.Package) throw new InvalidOperationException("NameNotFoundException: " + packageName);
            return new PackageInfo { PackageName = m.Package, VersionCode = m.VersionCode, VersionName = m.VersionName };
        }
    }
}
