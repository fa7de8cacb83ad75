using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Host;
using BackOffice;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AndroidGesture.Tests
{
    /// <summary>
    /// Each test: a fresh back office (the seed) at the app's BaseUri, and the app booted on a device
    /// with an empty data folder. The test fails if the app crashed.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected static readonly string AppDir = AppDomain.CurrentDomain.BaseDirectory;
        protected readonly Server BackOffice = new Server(Path.Combine(AppDir, "seed.json"));
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));

        protected AppTest()
        {
            BackOffice.Start(BaseUri);
            Device.Boot(AppDir, DataDir);
            // A fresh install has no push token (a lambda, so that Mono does not initialise the app's
            // statics before the device is booted).
            Device.Run(() => UserClient.fbtoken = null);
        }

        protected static string BaseUri => XDocument.Load(Path.Combine(AppDir, "Resources", "values", "strings.xml"))
            .Root.Elements("string").Single(e => (string)e.Attribute("name") == "BaseUri").Value;

        public void Dispose()
        {
            Device.Shutdown();
            BackOffice.Dispose();
            Directory.Delete(DataDir, true);
            Assert.Empty(Device.Crashes);
        }

        protected static void SignIn(string user = "sales1", string password = "1111")
        {
            Device.Type("txtUserName", user);
            Device.Type("txtUserPassword", password);
            Device.Click("btnLogin");
        }

        protected static void OpenMenuEntry(int entry)
        {
            Device.Click("imgVwMain");
            Device.Tap("lvMenuMain", entry);
        }

        /// <summary>Opens a delivery-request list from the menu, shows all of it and taps that request.</summary>
        protected static void OpenRequest(int menuEntry, int leadId)
        {
            OpenMenuEntry(menuEntry);
            Device.Click("btnAll");
            Device.Tap("listViewDR", RowOf("listViewDR", ":  " + leadId));
        }

        protected static int RowOf(string list, string text)
        {
            int row = Device.Rows(list).ToList().FindIndex(r => r.Contains(text));
            Assert.True(row >= 0, text + " not in " + string.Join("; ", Device.Rows(list)));
            return row;
        }

        /// <summary>
        /// Refreshes the list while the back office refuses the stored password, then again after
        /// emptying its data: the error is shown once, and the list ends empty.
        /// </summary>
        protected void RefreshFailsThenFindsNothing(string list, Action<Db> empty)
        {
            lock (BackOffice.Sync) BackOffice.Data.Users[0].Password = "changed";
            Device.Refresh(list);
            Assert.Single(Device.Toasts, t => t.StartsWith("حدث خطأ بالخادم"));
            lock (BackOffice.Sync) { BackOffice.Data.Users[0].Password = "1111"; empty(BackOffice.Data); }
            Device.Refresh(list);
            Assert.Single(Device.Toasts, t => t.StartsWith("حدث خطأ بالخادم"));
            Assert.Empty(Device.Rows(list));
        }

        protected T Locked<T>(Func<Db, T> read)
        {
            lock (BackOffice.Sync) return read(BackOffice.Data);
        }
    }
}
