// Stand-in for the company's back-office service (not the real one): the SOAP endpoint
// WebService.asmx (UsersProc) and the program entry point.
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Xml.Linq;

namespace BackOffice
{
    public partial class Server
    {
        static readonly XNamespace SoapNs = "http://schemas.xmlsoap.org/soap/envelope/", Tempuri = "http://tempuri.org/";

        /// <summary>
        /// SOAP 1.1 UsersProc(id, UserName, uPassword, isSalesMan, isGm, check): the id of the user
        /// with that user name and password (and that id, when id &gt; 0), who must be a sales person
        /// when isSalesMan and a manager when isGm; "0" when there is none. check "name" asks for
        /// the user's name instead of the id.
        /// </summary>
        string Soap(string xml)
        {
            var call = XDocument.Parse(xml).Root?.Element(SoapNs + "Body")?.Elements().FirstOrDefault();
            if (call == null || call.Name != Tempuri + "UsersProc") throw new InvalidOperationException("Unknown SOAP operation " + call?.Name);
            string P(string n) => call.Element(Tempuri + n)?.Value?.Trim() ?? "";
            int.TryParse(P("id"), out int id);
            bool salesMan = P("isSalesMan") == "true", gm = P("isGm") == "true";
            var u = Data.Users.FirstOrDefault(x => string.Equals(x.Login, P("UserName"), StringComparison.OrdinalIgnoreCase)
                && x.Password == P("uPassword") && (id <= 0 || x.Id == id)
                && (!salesMan || x.Role == "sales") && (!gm || x.Role == "manager"));
            string result = u == null ? "0" : string.Equals(P("check"), "name", StringComparison.OrdinalIgnoreCase) ? u.Name : u.Id.ToString();
            return Envelope($"<UsersProcResponse xmlns=\"http://tempuri.org/\"><UsersProcResult>{SecurityElement.Escape(result)}</UsersProcResult></UsersProcResponse>");
        }

        static string SoapFault(string message) => Envelope(
            $"<soap:Fault><faultcode>soap:Server</faultcode><faultstring>{SecurityElement.Escape(message)}</faultstring></soap:Fault>");

        static string Envelope(string body) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
            "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>" +
            body + "</soap:Body></soap:Envelope>";
    }

    public static class Program
    {
        /// <summary>
        /// BackOffice.exe [prefix] [dataFile] (or env BACKOFFICE_PREFIX / BACKOFFICE_DATA).
        /// Runs until stdin closes, or until killed when stdin is /dev/null (a background job).
        /// </summary>
        public static int Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("BACKOFFICE_PREFIX");
            string data = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("BACKOFFICE_DATA");
            if (string.IsNullOrEmpty(prefix)) prefix = "http://127.0.0.1:5080/";
            if (string.IsNullOrEmpty(data)) data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            try
            {
                using (var server = new Server(data))
                {
                    server.Start(prefix);
                    Console.WriteLine($"BackOffice stand-in listening on {server.Prefix} (data {data}, day {server.Today:yyyy-MM-dd})");
                    if (StdinIsNull()) Thread.Sleep(Timeout.Infinite);
                    while (Console.In.ReadLine() != null) { }
                    Console.WriteLine("BackOffice stand-in: stdin closed, stopping");
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("BackOffice stand-in: " + e.Message);
                return 1;
            }
        }

        static bool StdinIsNull()
        {
            try
            {
                var buf = new byte[256];
                int n = readlink("/proc/self/fd/0", buf, buf.Length);
                return n > 0 && System.Text.Encoding.UTF8.GetString(buf, 0, n) == "/dev/null";
            }
            catch { return false; }
        }

        [System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
        static extern int readlink(string path, byte[] buf, int size);
    }
}
