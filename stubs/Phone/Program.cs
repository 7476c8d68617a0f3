// Part of stubs/Phone, the phone stand-in: the program that starts the app on it (the README's start command).
//   dotnet run --project stubs/Phone -- [--server URL] [--data DIR] [--files DIR] [--until-idle [SECONDS]] [--max SECONDS]
//                                       [--answer accept|cancel] [--speed N] [--fingerprint accept|refuse]
// It prints each page that comes to the front, each alert, toast, loading dialog and address opened. While it runs,
// lines on standard input act as the user: tap TEXT|NAME, type NAME|PLACEHOLDER TEXT, enter NAME|PLACEHOLDER TEXT,
// leave NAME|PLACEHOLDER TEXT (typed, then the field left), keys NAME|LABEL KEYS (typed key by key after a tap, '<'
// deleting, then the field left; keys "Preço *" 14990), yes, no, pick BUTTON, choose ITEM (of a drop-down list),
// back, menu, page, quit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace Phone
{
    static class Program
    {
        static int Main(string[] args)
        {
            var o = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
                if (args[i].StartsWith("--"))
                    o[args[i].Substring(2)] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "";
            string Opt(string name, string env, string fallback) =>
                o.TryGetValue(name, out var v) ? v : Environment.GetEnvironmentVariable(env) ?? fallback;
            var server = Opt("server", "IXLAVO_PHONE_SERVER", "http://127.0.0.1:5080/");
            // the phone's data folder (LocalApplicationData): by default beside the program's own files
            var data = Path.GetFullPath(Opt("data", "IXLAVO_PHONE_DATA", Path.Combine(AppContext.BaseDirectory, "phone-data")));
            var files = Opt("files", "IXLAVO_PHONE_FILES", null);
            Console.WriteLine($"Phone: server {server}, data in {data}. Ctrl+C stops it.");
#if WITH_APP
            var s = PhoneApp.Start(server, data, files);
#else
            Console.WriteLine("Phone: built without the app (WithApp=false); nothing to start.");
            return 1;
            PhoneSession s = null;
#endif
            s.Device.Echo = true;
            if (o.TryGetValue("speed", out var speed)) s.TimeScale = double.Parse(speed);
            if (o.TryGetValue("answer", out var answer)) s.Platform.Dialogs.AlertResponder = _ => answer == "accept";
            // a fingerprint sensor that accepts or refuses the user's finger (by default the phone has none)
            if (o.TryGetValue("fingerprint", out var finger))
            {
                Plugin.Fingerprint.CrossFingerprint.Available = true;
                Plugin.Fingerprint.CrossFingerprint.Accepts = finger == "accept";
            }
            foreach (var line in s.Device.Log) Console.WriteLine(line);   // what came before Echo

            using var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
            var commands = new ConcurrentQueue<string>();
            new Thread(() => { string l; while ((l = Console.In.ReadLine()) != null) commands.Enqueue(l); }) { IsBackground = true }.Start();

            var end = DateTime.UtcNow + TimeSpan.FromSeconds(double.Parse(o.TryGetValue("max", out var m) ? m : "120"));
            bool untilIdle = o.TryGetValue("until-idle", out var idle);
            var quiet = TimeSpan.FromSeconds(string.IsNullOrEmpty(idle) ? 5 : double.Parse(idle));
            while (!stop.IsCancellationRequested)
            {
                s.Step();
                // Like a user, the next line acts once the screen has settled.
                if (s.QuietFor >= TimeSpan.FromSeconds(1.5))
                    Commands(s, commands, stop);
                if (untilIdle && (s.QuietFor >= quiet && commands.IsEmpty || DateTime.UtcNow > end)) break;
                Thread.Sleep(10);
            }
            bool busy = untilIdle && s.QuietFor < quiet;
            var waiting = s.OpenAlert != null ? $" waiting for an answer to \"{s.OpenAlert.Message}\";" : "";
            Console.WriteLine($"Phone: {(busy ? "still busy" : untilIdle ? "idle" : "stopped")} at {PhoneSession.Describe(s.CurrentPage)};{waiting} {s.Device.Errors.Count} error(s).");
            return busy ? 2 : 0;
        }

        static void Commands(PhoneSession s, ConcurrentQueue<string> commands, CancellationTokenSource stop)
        {
            if (commands.TryDequeue(out var line))
            {
                var parts = line.Trim().Split(' ', 2);
                var rest = parts.Length > 1 ? parts[1] : "";
                string First(out string text)     // NAME TEXT, or "A NAME WITH SPACES" TEXT
                {
                    int end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
                    if (end < 0) { text = ""; return rest.Trim('"'); }
                    text = rest.Substring(end + 1).TrimStart();
                    return rest.Substring(0, end).Trim('"');
                }
                try
                {
                    switch (parts[0])
                    {
                        case "tap": s.Tap(rest); break;
                        case "type": s.Type(First(out var t1), t1); break;
                        case "enter": s.Type(First(out var t2), t2, done: true); break;
                        case "leave": s.Type(First(out var t3), t3, leave: true); break;
                        case "keys": s.Keys(First(out var t4), t4); break;
                        case "yes": s.AnswerAlert(true); break;
                        case "no": s.AnswerAlert(false); break;
                        case "pick": s.AnswerActionSheet(rest); break;
                        case "choose": s.Choose(rest); break;
                        case "back": s.Back(); break;
                        case "menu": s.OpenMenu(); break;
                        case "page": Dump(s); break;
                        case "quit": stop.Cancel(); break;
                        case "": break;
                        default: Console.WriteLine("commands: tap X | type NAME TEXT | enter NAME TEXT | leave NAME TEXT | keys NAME KEYS | yes | no | pick BUTTON | choose ITEM | back | menu | page | quit"); break;
                    }
                }
                catch (Exception e) { Console.WriteLine("phone: " + e.Message); }
            }
        }

        /// What the user sees on the front page: its entries, buttons and texts.
        static void Dump(PhoneSession s)
        {
            Console.WriteLine("screen: " + PhoneSession.Describe(s.CurrentPage));
            bool Shown(Element e) { for (; e != null; e = e.Parent) if (e is VisualElement v && !v.IsVisible) return false; return true; }
            foreach (var e in s.All<Element>().Where(Shown))
                switch (e)
                {
                    case InputView i:
                        var named = e; while (named != null && string.IsNullOrEmpty(named.StyleId) && !(named is Page)) named = named.Parent;
                        Console.WriteLine($"  entry {named?.StyleId} [{(i as Entry)?.Placeholder ?? (i as Editor)?.Placeholder}] = '{i.Text}'");
                        break;
                    case Button b: Console.WriteLine($"  button {e.StyleId} '{b.Text}'"); break;
                    case Xamarin.Forms.Maps.Map m: foreach (var pin in m.Pins) Console.WriteLine($"  pin '{pin.Label}'"); break;
                    case Label l when !string.IsNullOrWhiteSpace(l.Text): Console.WriteLine($"  label {e.StyleId} '{l.Text}'"); break;
                }
        }
    }
}
