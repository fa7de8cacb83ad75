// Stand-in device shell: Main of Mono.Android.exe. Boots the app beside the exe and reads commands from stdin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Android.Host
{
    static class Shell
    {
        const string Help = "commands: screen | type <id> <text> | click <id> | check <id> | select <id> <n> | tap <id> <n> | hold <id> <n> | "
            + "menu <n> | yes | no | back | swipe left|right | touch | refresh <id> | push <docNo> [title] [body] | notification | quit";

        // Usage: mono Mono.Android.exe [dataDir]   (else $ANDROID_DEVICE_DATA, else ./.device)
        static int Main(string[] args)
        {
            var utf8 = new UTF8Encoding(false);
            var output = new StreamWriter(Console.OpenStandardOutput(), utf8) { AutoFlush = true };
            var input = new StreamReader(Console.OpenStandardInput(), utf8);
            Console.SetOut(new StreamWriter(Console.OpenStandardError(), utf8) { AutoFlush = true }); // the app's own prints

            string dataDir = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("ANDROID_DEVICE_DATA");
            if (string.IsNullOrEmpty(dataDir)) dataDir = Path.Combine(Environment.CurrentDirectory, ".device");
            try { Device.Boot(AppDomain.CurrentDomain.BaseDirectory, dataDir); }
            catch (Exception e) { output.WriteLine("boot failed: " + e.Message); return 1; }
            output.WriteLine($"device: app {Device.AppDir}, data {Device.DataDir}");
            output.Write(Device.Screen());

            bool echo = Console.IsInputRedirected;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (echo) output.WriteLine("> " + line);
                if (line == "quit" || line == "exit") break;
                try
                {
                    if (!Execute(line)) { output.WriteLine(Help); continue; }
                    if (Device.LastWaitTimedOut) output.WriteLine($"(the app is still busy after {Device.QuietTimeout.TotalSeconds:0} s)");
                    output.Write(Device.Screen());
                }
                catch (DeviceException e) { output.WriteLine(e.Message); }
                catch (FormatException) { output.WriteLine("expected a number: " + line); }
            }
            Device.Shutdown();
            return 0;
        }

        static bool Execute(string line)
        {
            var w = Words(line);
            string cmd = w[0], id = w.Count > 1 ? w[1] : null;
            int N(int i) => w.Count > i ? int.Parse(w[i]) : throw new DeviceException($"{cmd}: missing argument");
            string Id() => id ?? throw new DeviceException($"{cmd}: missing id");
            switch (cmd)
            {
                case "screen": break;
                case "type": Device.Type(Id(), Rest(line, 2)); break;
                case "click": Device.Click(Id()); break;
                case "check": Device.Check(Id()); break;
                case "select": Device.Select(Id(), N(2)); break;
                case "tap": Device.Tap(Id(), N(2)); break;
                case "hold": Device.Hold(Id(), N(2)); break;
                case "menu": Device.Menu(N(1)); break;
                case "yes": Device.Yes(); break;
                case "no": Device.No(); break;
                case "back": Device.Back(); break;
                case "swipe": Device.Swipe(Id()); break;
                case "touch": Device.Touch(); break;
                case "refresh": Device.Refresh(Id()); break;
                case "push": Device.Push(Id(), w.Count > 2 ? w[2] : null, w.Count > 3 ? w[3] : null); break;
                case "notification": Device.TapNotification(); break;
                default: return false;
            }
            return true;
        }

        // Words split at spaces; "double quotes" keep spaces.
        static List<string> Words(string line)
        {
            var words = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line + " ")
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (c == ' ' && !quoted) { if (any) words.Add(sb.ToString()); sb.Clear(); any = false; }
                else { sb.Append(c); any = true; }
            }
            return words;
        }

        // The text after the first n words, as typed (surrounding quotes removed).
        static string Rest(string line, int n)
        {
            string rest = line;
            for (int i = 0; i < n; i++)
            {
                rest = rest.TrimStart();
                int sp = rest.IndexOf(' ');
                rest = sp < 0 ? "" : rest.Substring(sp + 1);
            }
            rest = rest.Trim();
            return rest.Length >= 2 && rest[0] == '"' && rest[rest.Length - 1] == '"' ? rest.Substring(1, rest.Length - 2) : rest;
        }
    }
}
