// Stand-in device: boots the app from its folder, runs its UI thread, and is driven by the tests and the shell.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Firebase.Messaging;

namespace Android.Host
{
    // A driving call that cannot be done (unknown id, no dialog, row out of range...). Not a crash.
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }
    }

    public sealed class DialogInfo
    {
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string Positive { get; internal set; }
        public string Other { get; internal set; }
    }

    public sealed class NotificationInfo
    {
        public int Id { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
    }

    sealed class Manifest
    {
        public string Package = "", VersionName = "";
        public int VersionCode;
    }

    // The UI thread: one queue, installed as the thread's SynchronizationContext. It counts async void
    // operations in flight (the builder reports them), so "quiet" waits for awaits too.
    sealed class Looper : SynchronizationContext
    {
        readonly Queue<Action> queue = new Queue<Action>();
        internal readonly Thread Thread;
        bool running, stopped;
        int asyncOps;

        public Looper()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "ui" };
            Thread.Start();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action a;
                lock (queue)
                {
                    running = false;
                    while (queue.Count == 0 && !stopped) Monitor.Wait(queue);
                    if (stopped) return;
                    a = queue.Dequeue();
                    running = true;
                }
                // An exception thrown by a queued action is only recorded through Crash, and the
                // loop goes on to the next action. On Android, an uncaught exception on the main
                // thread ends the app's process.
                try { a(); } catch (Exception e) { Device.Crash(e); }
            }
        }

        internal bool Enqueue(Action a)
        {
            lock (queue)
            {
                if (stopped) return false;
                queue.Enqueue(a);
                Monitor.PulseAll(queue);
                return true;
            }
        }

        internal bool Idle { get { lock (queue) return queue.Count == 0 && !running && Volatile.Read(ref asyncOps) == 0; } }

        internal void Stop() { lock (queue) { stopped = true; queue.Clear(); Monitor.PulseAll(queue); } Thread.Join(2000); }

        // Runs a on the UI thread and waits; its exception is rethrown to the caller.
        internal void Invoke(Action a)
        {
            if (Thread.CurrentThread == Thread) { a(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                if (!Enqueue(() => { try { a(); } catch (Exception e) { error = e; } finally { done.Set(); } }))
                    throw new DeviceException("the device is shut down");
                while (!done.Wait(100)) lock (queue) if (stopped) throw new DeviceException("the device is shut down");
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref asyncOps);
        public override void OperationCompleted() => Interlocked.Decrement(ref asyncOps);
    }

    public static class Device
    {
        static readonly object gate = new object();
        static Looper looper;
        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<AlertDialog> dialogs = new List<AlertDialog>();
        static Android.Views.ContextMenu menu;
        static Activity menuOwner;
        static readonly List<string> toasts = new List<string>(), urls = new List<string>();
        static readonly List<Exception> crashes = new List<Exception>();
        static readonly List<Notification> notifications = new List<Notification>();
        static int toastsSeen, urlsSeen, crashesSeen;
        static Dictionary<string, Dictionary<string, int>> resIds;
        static Dictionary<string, string> strings = new Dictionary<string, string>();
        static long clock;

        internal static int Generation;
        internal static Manifest Manifest = new Manifest();
        internal static NotificationManager NotificationManager = new NotificationManager();

        public static string AppDir { get; private set; }
        public static string DataDir { get; private set; }
        public static Assembly App { get; private set; }
        public static TimeSpan QuietTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public static bool LastWaitTimedOut { get; private set; }
        public static bool Booted => looper != null;

        static Device()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string name = new AssemblyName(e.Name).Name;
                if (name == typeof(Device).Assembly.GetName().Name) return typeof(Device).Assembly;
                string file = AppDir == null ? null : Path.Combine(AppDir, name + ".dll");
                return file != null && File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
        }

        // Sets Application.Context for appDir/dataDir, starts the UI thread, loads the app, starts its
        // MainLauncher activity and waits until quiet. Boots again from scratch if already booted.
        public static void Boot(string appDir, string dataDir)
        {
            Shutdown();
            AppDir = Path.GetFullPath(appDir);
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            lock (gate)
            {
                toasts.Clear(); urls.Clear(); crashes.Clear(); notifications.Clear();
                toastsSeen = urlsSeen = crashesSeen = 0;
            }
            Interlocked.Increment(ref Generation);
            NotificationManager = new NotificationManager();
            Manifest = LoadManifest();
            strings = LoadStrings();
            Application.Context = new Application();
            App = LoadApp();
            LoadResourceIds(App);
            SharedPreferences.ReloadAll();
            hostBusy = int.MaxValue;
            for (int i = 0; i < 5; i++, Thread.Sleep(10)) hostBusy = Math.Min(hostBusy, BusyPoolThreads());
            looper = new Looper();
            var launcher = App.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new DeviceException("the app has no [Activity(MainLauncher = true)]");
            PostStart(new Intent(Application.Context, launcher), Application.Context);
            WaitQuiet();
        }

        // Ends the UI thread and forgets the activities, so that Boot can start afresh (same process).
        public static void Shutdown()
        {
            var l = looper;
            if (l == null) return;
            looper = null;
            Interlocked.Increment(ref Generation);
            l.Stop();
            stack.Clear(); dialogs.Clear(); menu = null; menuOwner = null;
        }

        static Manifest LoadManifest()
        {
            var m = new Manifest();
            string file = Path.Combine(AppDir, "Properties", "AndroidManifest.xml");
            if (!File.Exists(file)) { AddLog("W/Device: no Properties/AndroidManifest.xml"); return m; }
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var root = XDocument.Load(file).Root;
            m.Package = (string)root.Attribute("package") ?? "";
            m.VersionName = (string)root.Attribute(android + "versionName") ?? "";
            int.TryParse((string)root.Attribute(android + "versionCode"), out m.VersionCode);
            return m;
        }

        static Dictionary<string, string> LoadStrings()
        {
            var d = new Dictionary<string, string>();
            string dir = Path.Combine(AppDir, "Resources", "values");
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, "*.xml"))
                    foreach (var e in XDocument.Load(f).Root.Elements("string"))
                        d[(string)e.Attribute("name")] = e.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
            return d;
        }

        static Assembly LoadApp()
        {
            string file = Path.Combine(AppDir, "AndroidGesture.dll");
            if (!File.Exists(file))
                file = Directory.GetFiles(AppDir, "*.dll").FirstOrDefault(f =>
                {
                    try { return Assembly.LoadFrom(f).GetTypes().Any(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true); }
                    catch { return false; }
                }) ?? throw new DeviceException("no app assembly with a MainLauncher activity in " + AppDir);
            var name = AssemblyName.GetAssemblyName(file);
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name);
            if (loaded != null) return loaded;
            try { return Assembly.Load(name.Name); } catch { return Assembly.LoadFrom(file); }
        }

        // The app's Resource class (named by its ResourceDesignerAttribute): kind -> name -> id.
        static void LoadResourceIds(Assembly app)
        {
            var attr = app.GetCustomAttribute<ResourceDesignerAttribute>();
            var type = (attr != null ? app.GetType(attr.FullName) : null)
                ?? app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null)
                ?? throw new DeviceException("the app has no Resource class");
            resIds = type.GetNestedTypes().ToDictionary(n => n.Name, n => n.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetValue(null)));
        }

        internal static string ResourceName(string kind, int id) =>
            resIds != null && resIds.TryGetValue(kind, out var m) ? m.FirstOrDefault(p => p.Value == id).Key : null;

        internal static int? ResourceId(string kind, string name) =>
            resIds != null && resIds.TryGetValue(kind, out var m) && m.TryGetValue(name, out var id) ? id : (int?)null;

        internal static string StringValue(string name) => name != null && strings.TryGetValue(name, out var s) ? s : null;

        internal static bool OnUiThread => looper != null && Thread.CurrentThread == looper.Thread;

        internal static void PostUi(Action action, Context from)
        {
            if (from == null || from.Generation == Generation) looper?.Enqueue(action);
        }

        internal static void PostStart(Intent intent, Context from) => PostUi(() => Launch(intent), from);

        internal static void PostFinish(Activity a) => PostUi(() =>
        {
            int i = stack.IndexOf(a);
            if (i < 0) return;
            stack.RemoveAt(i);
            if (i == stack.Count && stack.Count > 0) Guard(stack[stack.Count - 1].PerformResume);
        }, a);

        // Creates the intent's activity (OnCreate then OnResume); an ActionView intent goes to the browser.
        static void Launch(Intent intent)
        {
            if (intent.Component == null)
            {
                if (intent.Action == Intent.ActionView && intent.Data != null) lock (gate) urls.Add(intent.Data.ToString());
                else AddLog("W/Device: no activity for " + intent.Action);
                return;
            }
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                int at = stack.FindLastIndex(x => x.GetType() == intent.Component);
                if (at >= 0)
                {
                    foreach (var x in stack.Skip(at)) x.Finishing = true;
                    stack.RemoveRange(at, stack.Count - at);
                }
            }
            Activity act = null;
            if (!Guard(() => act = (Activity)Activator.CreateInstance(intent.Component))) return;
            act.Intent = intent;
            stack.Add(act);
            // If the constructor or OnCreate throws, the crash is recorded and the app goes on. A
            // throwing OnCreate leaves the activity on the stack without OnResume, where Android
            // would end the process.
            if (Guard(act.PerformCreate) && !act.Finishing) Guard(act.PerformResume);
        }

        static bool Guard(Action a)
        {
            try { a(); return true; }
            catch (Exception e) { Crash(e); return false; }
        }

        internal static void Crash(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            lock (gate) crashes.Add(e);
            Console.Error.WriteLine("CRASH: " + e);
        }

        internal static void AddLog(string line) => Console.Error.WriteLine(line);

        internal static void AddToast(string text, Context from)
        {
            if (from == null || from.Generation == Generation) lock (gate) toasts.Add(text ?? "");
        }

        internal static void Notify(int id, Notification n, Context from)
        {
            if (from != null && from.Generation != Generation) return;
            lock (gate)
            {
                notifications.RemoveAll(x => x.Id == id);
                n.Id = id;
                notifications.Add(n);
            }
        }

        internal static void ShowDialog(AlertDialog d) { lock (gate) dialogs.Add(d); }
        internal static void DismissDialog(AlertDialog d) { lock (gate) dialogs.Remove(d); }

        internal static View Inflate(Context ctx, int resId, ViewGroup root)
        {
            View view;
            if (resId == Android.Resource.Layout.SimpleSpinnerItem || resId == Android.Resource.Layout.SimpleSpinnerDropDownItem)
                view = new TextView(ctx) { Id = 0x01020014 };
            else
            {
                string name = ResourceName("Layout", resId) ?? throw new InvalidOperationException($"Resource ID #0x{resId:x} is not a layout");
                string dir = Path.Combine(AppDir, "Resources", "layout");
                string file = (Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0])
                    .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => Path.GetFileNameWithoutExtension(f) == name ? 0 : 1).FirstOrDefault()
                    ?? throw new InvalidOperationException($"layout '{name}' not found in Resources/layout");
                view = Build(ctx, XDocument.Load(file).Root, root);
            }
            if (root == null) return view;
            root.AddView(view);
            return root;
        }

        static View Build(Context ctx, XElement e, ViewGroup parent)
        {
            string tag = e.Name.LocalName, cls = tag.Substring(tag.LastIndexOf('.') + 1);
            var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.IsPublic && t.Name == cls && typeof(View).IsAssignableFrom(t));
            // An unknown tag is logged and built as a plain View, or as a ViewGroup when it has
            // child elements; Android's LayoutInflater throws an InflateException instead.
            if (type == null) AddLog("W/LayoutInflater: no view class for <" + tag + ">");
            var v = (View)Activator.CreateInstance(type ?? (e.HasElements ? typeof(ViewGroup) : typeof(View)), ctx);
            int w = ViewGroup.LayoutParams.WrapContent, h = ViewGroup.LayoutParams.WrapContent;
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                // Only @string/ references are resolved. Any other reference, such as @color/ or
                // @dimen/, stays as literal text, whereas Android would resolve it to its
                // resource.
                string val = a.Value.StartsWith("@string/") ? StringValue(a.Value.Substring(8)) ?? a.Value : a.Value;
                // Only the attributes below take effect and all others are ignored, while Android
                // applies every attribute the view class supports.
                switch (a.Name.LocalName)
                {
                    case "id":
                        v.IdName = val.Substring(val.IndexOf('/') + 1);
                        v.Id = ResourceId("Id", v.IdName) ?? -1;
                        break;
                    case "text":
                        if (v is TextView t) t.Text = val;
                        break;
                    case "visibility": v.Visibility = val == "gone" ? ViewStates.Gone : val == "invisible" ? ViewStates.Invisible : ViewStates.Visible; break;
                    case "hint": if (v is TextView th) th.Hint = val; break;
                    case "checked": if (v is CompoundButton c) c.Checked = val == "true"; break;
                    case "enabled": v.Enabled = val != "false"; break;
                    case "layout_width": w = Dimension(val); break;
                    case "layout_height": h = Dimension(val); break;
                }
            }
            if (parent != null) v.LayoutParameters = parent.NewLayoutParams(w, h);
            // Child elements of an AdapterView are skipped without error, whereas Android's
            // inflater throws because AdapterView does not support addView.
            if (v is ViewGroup g && !(v is AdapterView))
                foreach (var child in e.Elements().Where(x => x.Name.LocalName != "requestFocus"))
                    g.AddView(Build(ctx, child, g));
            return v;
        }

        static int Dimension(string value)
        {
            if (value == "match_parent" || value == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            string digits = new string(value.TakeWhile(char.IsDigit).ToArray());
            // The leading digits are used as pixels with no density scaling, so 16dp and 16sp both
            // give 16, while Android multiplies dp by the screen density. A value without leading
            // digits, such as wrap_content or @dimen/x, gives WrapContent.
            return digits.Length > 0 ? int.Parse(digits) : ViewGroup.LayoutParams.WrapContent;
        }

        // The view and all below it, depth first; list rows only when intoLists.
        internal static List<View> Descendants(View v, bool intoLists = true)
        {
            var all = new List<View>();
            void Walk(View x)
            {
                if (x == null) return;
                all.Add(x);
                if (x is ViewGroup g && (intoLists || !(x is AdapterView))) foreach (var c in g.Children) Walk(c);
            }
            Walk(v);
            return all;
        }

        public static void Click(string id) => Press<View>(id);
        public static void Check(string id) => Press<CompoundButton>(id);

        // A tap on the view: through Activity.DispatchTouchEvent, then its click when enabled.
        static void Press<T>(string id) where T : View => Drive(() =>
        {
            var a = Front(); var v = Shown<T>(a, id);
            if (Tap(a) && v.Enabled) v.PerformClick();
        });

        public static void Type(string id, string text) => Drive(() =>
        {
            var e = Shown<EditText>(Front(), id);
            if (!e.Enabled) throw new DeviceException($"'{id}' is disabled");
            e.Text = text ?? "";
        });

        public static void Select(string id, int n) => Drive(() =>
        {
            var a = Front(); var s = Shown<Spinner>(a, id);
            int count = s.Adapter?.Count ?? 0;
            if (n < 0 || n >= count) throw new DeviceException($"'{id}' has {count} items");
            if (Tap(a) && s.Enabled) s.SetSelection(n);
        });

        public static void Tap(string id, int row) => Drive(() =>
        {
            var a = Front(); var l = Shown<AbsListView>(a, id); var r = Row(l, id, row);
            if (!Tap(a) || !l.Enabled) return;
            if (r.HasClick) r.PerformClick(); else l.RaiseItemClick(r, row);
        });

        public static void Hold(string id, int row) => Drive(() =>
        {
            var a = Front(); var l = Shown<AbsListView>(a, id); var r = Row(l, id, row);
            if (!a.ContextMenuViews.Contains(l)) throw new DeviceException($"'{id}' has no context menu");
            if (!Tap(a, true)) return;
            var m = new Android.Views.ContextMenu { Info = new AdapterView.AdapterContextMenuInfo(r, row, l.Adapter?.GetItemId(row) ?? row) };
            a.OnCreateContextMenu(m, l, m.Info);
            if (m.Items.Count > 0) { menu = m; menuOwner = a; }
        });

        public static void Menu(int n) => Drive(() =>
        {
            var m = menu ?? throw new DeviceException("no context menu is open");
            if (n < 0 || n >= m.Items.Count) throw new DeviceException($"the context menu has {m.Items.Count} entries");
            menu = null;
            menuOwner.OnContextItemSelected(m.Items[n]);
        });

        public static void Yes() => Answer(true);
        public static void No() => Answer(false);

        static void Answer(bool positive) => Drive(() =>
        {
            AlertDialog d;
            lock (gate) d = dialogs.LastOrDefault() ?? throw new DeviceException("no dialog is open");
            if ((positive ? d.PositiveText : d.NeutralText) == null) throw new DeviceException("the dialog has no such button");
            DismissDialog(d);
            (positive ? d.Positive : d.Neutral)?.Invoke(d, new DialogClickEventArgs(positive ? -1 : -3));
        });

        // Closes an open context menu or dialog, else the current activity's OnBackPressed.
        public static void Back() => Drive(() =>
        {
            if (menu != null) { menu = null; return; }
            lock (gate) if (dialogs.Count > 0) { dialogs.RemoveAt(dialogs.Count - 1); return; }
            Current0().OnBackPressed();
        });

        public static void Swipe(string direction) => Drive(() =>
        {
            var a = Front();
            if (direction == "left") Gesture(a, 600, 640, 120, 640);
            else if (direction == "right") Gesture(a, 120, 640, 600, 640);
            else throw new DeviceException("swipe left or swipe right");
        });

        public static void Touch() => Drive(() => Tap(Front()));

        public static void Refresh(string id) => Drive(() =>
        {
            var a = Front(); View v = Shown<View>(a, id);
            while (v != null && !(v is SwipeRefreshLayout)) v = v.ParentGroup;
            var r = v as SwipeRefreshLayout ?? throw new DeviceException($"'{id}' is not in a SwipeRefreshLayout");
            Gesture(a, 360, 300, 360, 900);
            if (r.Enabled) r.PerformRefresh();
        });

        // A push message with data {docNo} (none when docNo is null) and a notification title/body,
        // handed to the app's messaging service (created anew, on a worker thread as Firebase does).
        public static void Push(string docNo, string title = null, string body = null)
        {
            if (!Booted) throw new DeviceException("the device is not booted");
            var type = App.GetTypes().FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")))
                ?? throw new DeviceException("the app has no Firebase messaging service");
            var data = new Dictionary<string, string>();
            if (docNo != null) data["docNo"] = docNo;
            var msg = new RemoteMessage("fcm", data, title ?? "New request", body ?? "Request " + docNo);
            var worker = new Thread(() => Guard(() => ((FirebaseMessagingService)Activator.CreateInstance(type)).OnMessageReceived(msg))) { IsBackground = true };
            worker.Start();
            worker.Join();
            WaitQuiet();
        }

        // Taps the newest notification: starts its PendingIntent's activity with its extras.
        public static void TapNotification() => Drive(() =>
        {
            Notification n;
            lock (gate)
            {
                n = notifications.LastOrDefault() ?? throw new DeviceException("no notification");
                if (n.AutoCancel) notifications.Remove(n);
            }
            if (n.ContentIntent != null) Launch(n.ContentIntent.Send());
        });

        // Runs action on the UI thread (its exception goes to the caller), then waits until quiet.
        public static void Run(Action action)
        {
            Ui().Invoke(action);
            WaitQuiet();
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        // Quiet: UI queue empty, no async void in flight, no thread-pool work, for 60 ms in a row.
        public static bool WaitQuiet()
        {
            var l = looper;
            if (l == null || OnUiThread) return true;
            var deadline = DateTime.UtcNow + QuietTimeout;
            for (int calm = 0; calm < 6;)
            {
                if (DateTime.UtcNow > deadline) return !(LastWaitTimedOut = true);
                Thread.Sleep(10);
                calm = l.Idle && BusyPoolThreads() <= hostBusy ? calm + 1 : 0;
            }
            return !(LastWaitTimedOut = false);
        }

        // Pool threads busy with the host's own work (a test runner's, say), counted at boot when the
        // app has not started yet: only what is busy beyond them is the app's.
        static int hostBusy;

        static int BusyPoolThreads()
        {
            ThreadPool.GetMaxThreads(out int mw, out int mi);
            ThreadPool.GetAvailableThreads(out int aw, out int ai);
            return mw - aw + mi - ai;
        }

        static Looper Ui() => looper ?? throw new DeviceException("the device is not booted");

        static void Drive(Action action)
        {
            Ui().Invoke(() =>
            {
                try { action(); }
                catch (Exception e) when (!(e is DeviceException)) { Crash(e); }
            });
            WaitQuiet();
        }

        static Activity Top => stack.Count > 0 ? stack[stack.Count - 1] : null;
        static Activity Current0() => Top ?? throw new DeviceException("no activity is running (the app is closed)");

        static Activity Front()
        {
            if (menu != null) throw new DeviceException("a context menu is open: menu <n> or back");
            lock (gate) if (dialogs.Count > 0) throw new DeviceException("a dialog is open: yes, no or back");
            return Current0();
        }

        static View FindIn(Activity a, string id)
        {
            int? rid = ResourceId("Id", id);
            var all = Descendants(a?.Content, false).Where(v => v.IdName == id || (rid != null && v.Id == rid)).ToList();
            return all.FirstOrDefault(v => v.IsShown) ?? all.FirstOrDefault();
        }

        static T Shown<T>(Activity a, string id) where T : View
        {
            var v = FindIn(a, id) ?? throw new DeviceException($"no view '{id}' on {a.GetType().Name}");
            if (!(v is T t)) throw new DeviceException($"'{id}' is a {v.GetType().Name}, not a {typeof(T).Name}");
            if (!v.IsShown) throw new DeviceException($"'{id}' is not shown");
            return t;
        }

        static View Row(AbsListView l, string id, int row) =>
            row >= 0 && row < l.ChildCount ? l.Children[row] : throw new DeviceException($"'{id}' has {l.ChildCount} rows");

        // A tap through Activity.DispatchTouchEvent; true when the base delivered it to the view.
        static bool Tap(Activity a, bool longPress = false)
        {
            a.TouchDelivered = false;
            long t = clock += 10000;
            Send(a, MotionEventActions.Down, 360, 640, t);
            Send(a, MotionEventActions.Up, 360, 640, t + (longPress ? 700 : 60));
            return a.TouchDelivered;
        }

        static void Gesture(Activity a, float x0, float y0, float x1, float y1)
        {
            long t = clock += 10000;
            Send(a, MotionEventActions.Down, x0, y0, t);
            for (int i = 1; i <= 4; i++) Send(a, MotionEventActions.Move, x0 + (x1 - x0) * i / 4, y0 + (y1 - y0) * i / 4, t + 25 * i);
            Send(a, MotionEventActions.Up, x1, y1, t + 100);
        }

        static void Send(Activity a, MotionEventActions action, float x, float y, long t) =>
            Guard(() => a.DispatchTouchEvent(new MotionEvent(action, x, y, t)));

        static T OnUi<T>(Func<T> f)
        {
            if (looper == null || OnUiThread) return f();
            T r = default(T);
            looper.Invoke(() => r = f());
            return r;
        }

        public static Activity Current => OnUi(() => Top);
        public static T Find<T>(string id) where T : View => OnUi(() => FindIn(Top, id) as T);
        public static string Text(string id) => Find<TextView>(id)?.Text;

        public static IReadOnlyList<string> Rows(string id) =>
            OnUi(() => (FindIn(Top, id) as AbsListView)?.Children.Select(RowText).ToList());

        public static IReadOnlyList<string> Items(string id) => OnUi(() => Items(FindIn(Top, id) as Spinner));

        public static int Selection(string id) => OnUi(() => (FindIn(Top, id) as Spinner)?.Selected ?? -1);

        public static DialogInfo Dialog
        {
            get
            {
                lock (gate)
                {
                    var d = dialogs.LastOrDefault();
                    return d == null ? null : new DialogInfo { Title = d.Title, Message = d.Message, Positive = d.PositiveText, Other = d.NeutralText };
                }
            }
        }

        public static IReadOnlyList<string> MenuEntries => OnUi(() => menu?.Items.Select(i => i.Title).ToList());

        public static IReadOnlyList<string> Toasts { get { lock (gate) return toasts.ToList(); } }
        public static IReadOnlyList<string> OpenedUrls { get { lock (gate) return urls.ToList(); } }
        public static IReadOnlyList<Exception> Crashes { get { lock (gate) return crashes.ToList(); } }

        public static IReadOnlyList<NotificationInfo> Notifications
        {
            get { lock (gate) return notifications.Select(n => new NotificationInfo { Id = n.Id, Title = n.Title, Text = n.Text }).ToList(); }
        }

        static List<string> Items(Spinner s)
        {
            var list = new List<string>();
            for (int i = 0; s?.Adapter != null && i < s.Adapter.Count; i++) list.Add(s.Adapter.GetItem(i)?.ToString());
            return s == null ? null : list;
        }

        static string RowText(View row) => string.Join(" | ", Descendants(row).Where(v => v.IsShown)
            .OfType<TextView>().Select(t => OneLine(t.Text)).Where(t => t.Length > 0));

        static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace("\n", " / ").Trim();

        // What the shell prints: the activity, each shown view with an id, list rows, spinners, the open
        // dialog or context menu, then what is new since the last Screen(): toasts, opened URLs, crashes;
        // and the notifications shown.
        public static string Screen() => OnUi(() =>
        {
            var sb = new StringBuilder();
            var a = Top;
            if (a == null) sb.AppendLine("== no activity (the app is closed) ==");
            else
            {
                string label = a.GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
                sb.AppendLine($"== {a.GetType().Name}{(label != null && label != a.GetType().Name ? " (" + label + ")" : "")} ==");
                if (stack.Count > 1) sb.AppendLine("stack: " + string.Join(" > ", stack.Select(x => x.GetType().Name)));
                foreach (var v in Descendants(a.Content, false).Where(v => v.IsShown))
                {
                    string name = v.IdName ?? ResourceName("Id", v.Id);
                    if (name != null) sb.AppendLine(Describe(v, name));
                }
            }
            lock (gate)
            {
                foreach (var d in dialogs)
                    sb.AppendLine($"[dialog] {d.Title}: {d.Message}  (yes: {d.PositiveText ?? "-"}, no: {d.NeutralText ?? "-"})");
                if (menu != null) sb.AppendLine("[context menu] " + string.Join("  ", menu.Items.Select((m, i) => $"{i}: {m.Title}")));
                foreach (var t in toasts.Skip(toastsSeen)) sb.AppendLine("[toast] " + t);
                foreach (var n in notifications) sb.AppendLine($"[notification] {n.Title}: {n.Text}");
                foreach (var u in urls.Skip(urlsSeen)) sb.AppendLine("[browser] " + u);
                foreach (var c in crashes.Skip(crashesSeen)) sb.AppendLine($"[CRASH] {c.GetType().FullName}: {c.Message}" + (c.InnerException != null ? " -> " + c.InnerException.Message : ""));
                toastsSeen = toasts.Count; urlsSeen = urls.Count; crashesSeen = crashes.Count;
            }
            return sb.ToString();
        });

        static string Describe(View v, string name)
        {
            var s = new StringBuilder($"{name} ({v.GetType().Name})");
            switch (v)
            {
                case CompoundButton c: s.Append($" [{(c.Checked ? "x" : " ")}] \"{OneLine(c.Text)}\""); break;
                case TextView t: s.Append($": \"{OneLine(t.Text)}\"" + (t.Text.Length == 0 && t.Hint != null ? $" (hint: {t.Hint})" : "")); break;
                case Spinner sp:
                    var items = Items(sp);
                    s.Append($": {items.Count} items" + (sp.Selected >= 0 && sp.Selected < items.Count ? $", selected {sp.Selected}: \"{items[sp.Selected]}\"" : ""));
                    for (int i = 0; i < items.Count; i++) s.Append($"\n  {i}: {items[i]}");
                    break;
                case AbsListView l:
                    s.Append($": {l.ChildCount} rows");
                    for (int i = 0; i < l.ChildCount; i++) s.Append($"\n  {i}: {RowText(l.Children[i])}");
                    break;
                case SwipeRefreshLayout r when r.Refreshing: s.Append(" refreshing"); break;
            }
            if (!v.Enabled) s.Append(" (disabled)");
            return s.ToString();
        }
    }
}
