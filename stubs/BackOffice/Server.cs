// Stand-in for the company's back-office HTTP API (not the real service). Answers the app's
// POST api/<Controller>/<Action> calls (JSON body with userName and password) and the SOAP call
// WebService.asmx UsersProc, from records kept in memory (see Data.cs and seed.json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackOffice
{
    /// <summary>A failed request: HTTP status and the plain text the app shows.</summary>
    public class ApiError : Exception
    {
        public int Status;
        public ApiError(int status, string message) : base(message) { Status = status; }
    }

    public partial class Server : IDisposable
    {
        /// <summary>The in-memory records (a fresh copy of the data file). Lock <see cref="Sync"/> to read them while running.</summary>
        public Db Data { get; }
        public object Sync { get; } = new object();
        /// <summary>The day the seed's relative dates were resolved against.</summary>
        public DateTime Today { get; }
        public string Prefix { get; private set; }

        HttpListener listener;
        Thread loop;
        readonly Dictionary<string, Func<User, JObject, JToken>> routes;

        public Server(string dataFile) : this(dataFile, DateTime.Today) { }

        public Server(string dataFile, DateTime today)
        {
            Today = today.Date;
            Data = Db.Load(dataFile, Today);
            routes = Routes();
        }

        /// <summary>Starts listening on an HttpListener prefix such as "http://127.0.0.1:5080/".</summary>
        public void Start(string prefix = "http://127.0.0.1:5080/")
        {
            if (listener != null) throw new InvalidOperationException("already started");
            if (!prefix.EndsWith("/")) prefix += "/";
            Prefix = prefix;
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            loop = new Thread(Loop) { IsBackground = true, Name = "BackOffice" };
            loop.Start();
        }

        public void Stop()
        {
            var l = listener;
            listener = null;
            if (l == null) return;
            try { l.Stop(); l.Close(); } catch { }
            loop?.Join(2000);
        }

        public void Dispose() => Stop();

        void Loop()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch { break; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            string body, type = "application/json; charset=utf-8";
            try
            {
                string text;
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
                string basePath = new Uri(Prefix.Replace("*", "x").Replace("+", "x")).AbsolutePath;
                string path = ctx.Request.Url.AbsolutePath;
                if (path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) path = path.Substring(basePath.Length);
                path = path.Trim('/').ToLowerInvariant();
                if (ctx.Request.HttpMethod != "POST") throw new ApiError(405, "Only POST is supported");
                if (path == "webservice.asmx")
                {
                    type = "text/xml; charset=utf-8";
                    try { lock (Sync) body = Soap(text); }
                    catch (Exception ex) { status = 500; body = SoapFault(ex.Message); }
                }
                else
                {
                    JObject req;
                    try
                    {
                        using (var jr = new JsonTextReader(new StringReader(string.IsNullOrWhiteSpace(text) ? "{}" : text)) { DateParseHandling = DateParseHandling.None })
                            req = JObject.Load(jr);
                    }
                    catch (JsonException) { throw new ApiError(400, "The request body is not a JSON object"); }
                    lock (Sync) body = Dispatch(path, req).ToString(Formatting.None);
                }
            }
            catch (ApiError e) { status = e.Status; body = e.Message; type = "text/plain; charset=utf-8"; }
            catch (Exception e) { status = 500; body = "Back office error: " + e.Message; type = "text/plain; charset=utf-8"; }
            try
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.OutputStream.Close();
            }
            catch { }
        }

        /// <summary>Answers one API call (path like "api/lead/getbyid", any case) as the HTTP endpoint would.</summary>
        public JToken Dispatch(string path, JObject req)
        {
            path = path.Trim('/').ToLowerInvariant();
            if (path == "api/user/authenticate")
            {
                var u = Find(req);
                return u == null ? new JArray() : Table(new[] { new JObject { ["id"] = u.Id, ["name"] = u.Name } });
            }
            if (!routes.TryGetValue(path, out var f)) throw new ApiError(404, "No such route: " + path);
            var user = Find(req) ?? throw new ApiError(401, "Wrong user name or password");
            return f(user, req);
        }

        User Find(JObject req)
        {
            string name = Str(req, "userName"), pass = Str(req, "password");
            return Data.Users.FirstOrDefault(u => string.Equals(u.Login, name, StringComparison.OrdinalIgnoreCase) && u.Password == pass && pass != null);
        }

        // ---- request fields -------------------------------------------------------------------------

        static JToken Field(JObject o, string name) => o.GetValue(name, StringComparison.OrdinalIgnoreCase);

        public static string Str(JObject o, string name)
        {
            var t = Field(o, name);
            if (t == null || t.Type == JTokenType.Null) return null;
            if (t is JValue v && v.Value is IFormattable f) return f.ToString(null, CultureInfo.InvariantCulture);
            return t.ToString().Trim();
        }

        public static int Int(JObject o, string name)
        {
            var s = Str(o, name);
            if (s == null || s == "") return 0;
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && d == Math.Floor(d)) return (int)d;
            throw new ApiError(400, $"'{name}' must be a whole number");
        }

        public static double Dbl(JObject o, string name)
        {
            var s = Str(o, name);
            if (s == null || s == "") return 0;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            throw new ApiError(400, $"'{name}' must be a number");
        }

        public static DateTime? Date(JObject o, string name)
        {
            var s = Str(o, name);
            if (string.IsNullOrEmpty(s)) return null;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)) return d.Date;
            throw new ApiError(400, $"'{name}' is not a date");
        }

        /// <summary>ProductIds arrives as a JSON array inside a string ("[1,2]"); a plain array is accepted too.</summary>
        static int[] Ids(JObject o, string name)
        {
            var t = Field(o, name);
            if (t == null || t.Type == JTokenType.Null) return new int[0];
            try
            {
                var arr = t.Type == JTokenType.Array ? (JArray)t : JArray.Parse(t.ToString());
                return arr.Select(x => (int)x).ToArray();
            }
            catch (Exception) { throw new ApiError(400, $"'{name}' must be a JSON array of ids"); }
        }

        // ---- answers -------------------------------------------------------------------------------

        /// <summary>A text cell: the value, or false when missing (the app tests ToString() != "False").</summary>
        static JToken Txt(string s) => string.IsNullOrEmpty(s) ? (JToken)false : s;

        static string Iso(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);

        static double R2(double d) => Math.Round(d, 2, MidpointRounding.AwayFromZero);

        /// <summary>
        /// A table answer. The app's DataTable takes each column's type from the first row, so a
        /// column that holds text in some row carries the text "False" (not the boolean) for a
        /// missing value in the others; a column missing in every row stays boolean false.
        /// </summary>
        static JArray Table(IEnumerable<JObject> rows)
        {
            var list = rows.ToList();
            var textCols = new HashSet<string>(list.SelectMany(r => r.Properties()).Where(p => p.Value.Type == JTokenType.String).Select(p => p.Name));
            foreach (var r in list)
                foreach (var p in r.Properties())
                    if (p.Value.Type == JTokenType.Boolean && textCols.Contains(p.Name) && !(bool)p.Value) p.Value = "False";
            return new JArray(list);
        }
    }
}
