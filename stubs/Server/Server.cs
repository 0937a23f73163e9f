// Stand-in for the game server (outside, not available here): the TNet game server and the Photon cloud
// relay in one console program on loopback. It relays calls between the clients in the same TNet port +
// channel or the same Photon region + room (telling joins and leaves), and answers the server-side calls:
// RegisterRequest8, MoveRequest2, ChatMessagesToServer, AutomachRegister / AutomachFeedback "cancel".
// A line typed on its standard input goes to every player as a server chat message.
// Wire format: stubs/Relays/Wire.cs. Settings: command-line options or env vars (see Settings).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using RelayWire;

namespace CheckersServer
{
    // --address A --country C --city X --lang N --lat F --lon F --twait F, or env CHECKERS_SERVER_ADDRESS,
    // CHECKERS_SERVER_COUNTRY, _CITY, _LANG, _LAT, _LON, _TWAIT (options win).
    public class Settings
    {
        public string address = "127.0.0.1";
        public string country = "us", city = "New York";
        public int lang = 0;
        public float lat = 40.7f, lon = -74.0f;
        public float automatchWait = 0f;

        public static Settings Parse(string[] args)
        {
            Dictionary<string, string> v = new Dictionary<string, string>();
            foreach (string k in new[] { "address", "country", "city", "lang", "lat", "lon", "twait" })
            {
                string e = Environment.GetEnvironmentVariable("CHECKERS_SERVER_" + k.ToUpperInvariant());
                if (!string.IsNullOrEmpty(e)) v[k] = e;
            }
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (!args[i].StartsWith("--")) throw new ArgumentException("unknown argument " + args[i]);
                v[args[i].Substring(2)] = args[i + 1];
            }
            Settings s = new Settings();
            CultureInfo ci = CultureInfo.InvariantCulture;
            foreach (KeyValuePair<string, string> kv in v)
            {
                switch (kv.Key)
                {
                    case "address": s.address = kv.Value; break;
                    case "country": s.country = kv.Value; break;
                    case "city": s.city = kv.Value; break;
                    case "lang": s.lang = int.Parse(kv.Value, ci); break;
                    case "lat": s.lat = float.Parse(kv.Value, ci); break;
                    case "lon": s.lon = float.Parse(kv.Value, ci); break;
                    case "twait": s.automatchWait = float.Parse(kv.Value, ci); break;
                    default: throw new ArgumentException("unknown option --" + kv.Key);
                }
            }
            return s;
        }
    }

    public class Conn
    {
        public int id, port;
        public bool photon;
        public string name = string.Empty, region = string.Empty, group, groupName;
        internal TcpClient tcp;
        internal Stream stream;
        public string Tag { get { return (photon ? "photon " + region : "tnet " + port) + "/" + (groupName ?? "-") + " #" + id + " " + (name.Length > 8 ? name.Substring(0, 8) : name); } }
    }

    // A player waiting for an automatch: its ranges (AutomachRegister) and where it registered.
    public class Waiting
    {
        public string uniq, raw;
        public int moveMin, moveMax, totalMin, totalMax, eloMin, eloMax, side;
        internal readonly List<KeyValuePair<Conn, string>> endpoints = new List<KeyValuePair<Conn, string>>();

        public int Elo { get { int e; return raw.Length >= 12 && int.TryParse(raw.Substring(8, 4), out e) ? e : 0; } }

        public static Waiting From(object[] a)
        {
            Waiting w = new Waiting { raw = (string)a[0], side = (int)a[8] };
            w.uniq = w.raw.Length >= 8 ? w.raw.Substring(0, 8) : w.raw;
            w.moveMin = Math.Min((int)a[1], (int)a[2]); w.moveMax = Math.Max((int)a[1], (int)a[2]);
            w.totalMin = Math.Min((int)a[3], (int)a[4]); w.totalMax = Math.Max((int)a[3], (int)a[4]);
            w.eloMin = (int)a[5]; w.eloMax = (int)a[6];
            return w;
        }

        // An elo max of 0 or the full slider range (850..2800) takes any rating.
        public bool Accepts(int elo) { return eloMax == 0 || (eloMin <= 850 && eloMax >= 2800) || (elo >= eloMin && elo <= eloMax); }

        // Ranges meet when move time and total time overlap and each one's rating is in the other's range;
        // the agreed times are the lowest values inside both ranges.
        public static bool Meet(Waiting a, Waiting b, out int tMovemax, out int tTotal)
        {
            tMovemax = Math.Max(a.moveMin, b.moveMin);
            tTotal = Math.Max(a.totalMin, b.totalMin);
            return tMovemax <= Math.Min(a.moveMax, b.moveMax) && tTotal <= Math.Min(a.totalMax, b.totalMax)
                && a.Accepts(b.Elo) && b.Accepts(a.Elo);
        }
    }

    public static class Server
    {
        public static Settings settings = new Settings();
        public static readonly int[] TNetPorts = { 6227, 6127, 6327, 6427, 6527, 6627, 6727, 6827 };
        public const int PhotonPort = 5055;

        static readonly object sync = new object();
        static readonly List<TcpListener> listeners = new List<TcpListener>();
        static readonly List<Conn> conns = new List<Conn>();
        static readonly Dictionary<string, List<Conn>> groups = new Dictionary<string, List<Conn>>();
        static readonly List<Waiting> waiting = new List<Waiting>();
        static readonly Dictionary<string, DateTime> paired = new Dictionary<string, DateTime>();
        static readonly Random rnd = new Random();
        static int refs, nextId;

        public static int Main(string[] args)
        {
            try { settings = Settings.Parse(args); }
            catch (Exception e) { Console.Error.WriteLine(e.Message); return 2; }
            Start();
            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
            // Each line typed here goes to every player as a server chat message.
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) Say(line);
            }) { IsBackground = true }.Start();
            quit.WaitOne();
            Stop();
            return 0;
        }

        // Listens on all ports; a second Start in the same process only counts (tests share one server).
        public static void Start()
        {
            lock (sync)
            {
                if (refs++ > 0) return;
                try
                {
                    IPAddress ip = IPAddress.Parse(settings.address);
                    foreach (int port in TNetPorts.Append(PhotonPort))
                    {
                        TcpListener l = new TcpListener(ip, port);
                        l.Start();
                        listeners.Add(l);
                        int p = port;
                        new Thread(() => Accept(l, p)) { IsBackground = true, Name = "accept " + p }.Start();
                    }
                }
                catch (Exception) { refs = 0; Close(); throw; }
            }
            Console.WriteLine("Checkers server stand-in listening on " + settings.address + ": TNet " + string.Join(",", TNetPorts)
                + ", Photon " + PhotonPort + "; location " + settings.country + " " + settings.city);
        }

        public static void Stop()
        {
            lock (sync) { if (refs == 0 || --refs > 0) return; Close(); }
        }

        static void Close()
        {
            foreach (TcpListener l in listeners) l.Stop();
            listeners.Clear();
            foreach (Conn c in conns) c.tcp.Close();
            conns.Clear(); groups.Clear(); waiting.Clear(); paired.Clear();
        }

        static void Log(Conn c, string s) { Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + "[" + c.Tag + "] " + s); }

        static void Accept(TcpListener l, int port)
        {
            while (true)
            {
                TcpClient t;
                try { t = l.AcceptTcpClient(); } catch (Exception) { return; }
                t.NoDelay = true;
                t.SendTimeout = 3000;
                Conn c = new Conn { tcp = t, stream = t.GetStream(), port = port, photon = port == PhotonPort };
                lock (sync) { c.id = ++nextId; conns.Add(c); }
                new Thread(() => Read(c)) { IsBackground = true, Name = "conn " + c.id }.Start();
            }
        }

        static void Read(Conn c)
        {
            try
            {
                StreamReader r = new StreamReader(c.stream, Encoding.UTF8);
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    if (line.Length == 0) continue;
                    JsonObject m = JsonNode.Parse(line).AsObject();
                    lock (sync)
                    {
                        try { Handle(c, m); }
                        catch (Exception e) { Log(c, "bad message " + line + ": " + e.Message); }
                    }
                }
            }
            catch (Exception) { }
            lock (sync)
            {
                if (!conns.Remove(c)) return;
                Leave(c);
                c.tcp.Close();
                Log(c, "disconnected");
            }
        }

        static void Write(Conn c, string line)
        {
            byte[] b = Encoding.UTF8.GetBytes(line + "\n");
            try { c.stream.Write(b, 0, b.Length); } catch (Exception) { c.tcp.Close(); }
        }

        static void Handle(Conn c, JsonObject m)
        {
            switch ((string)m["op"])
            {
                case "hello":
                    c.name = (string)m["name"] ?? string.Empty;
                    c.region = (string)m["region"] ?? string.Empty;
                    Write(c, new JsonObject { ["op"] = "hello", ["id"] = c.id }.ToJsonString());
                    Log(c, "connected");
                    break;
                case "join":
                    Leave(c);
                    c.groupName = (string)m["group"];
                    c.group = (c.photon ? "ph " + c.region : "tn " + c.port) + " " + c.groupName;
                    if (!groups.TryGetValue(c.group, out List<Conn> list)) groups[c.group] = list = new List<Conn>();
                    JsonArray others = new JsonArray();
                    foreach (Conn o in list) others.Add(new JsonObject { ["id"] = o.id, ["name"] = o.name });
                    Write(c, new JsonObject { ["op"] = "joined", ["group"] = c.groupName, ["players"] = others }.ToJsonString());
                    string pj = new JsonObject { ["op"] = "pjoin", ["id"] = c.id, ["name"] = c.name }.ToJsonString();
                    foreach (Conn o in list) Write(o, pj);
                    list.Add(c);
                    Log(c, "joined (" + list.Count + " in)");
                    break;
                case "leave":
                    Leave(c);
                    break;
                case "call":
                    if (c.group == null) break;
                    string fn = (string)m["fn"];
                    string relay = new JsonObject { ["op"] = "call", ["fn"] = fn, ["args"] = m["args"]?.DeepClone(), ["from"] = c.id, ["name"] = c.name }.ToJsonString();
                    foreach (Conn o in groups[c.group]) if (o != c) Write(o, relay);
                    Answer(c, fn, Wire.Unpack(m["args"]?.AsArray()));
                    break;
            }
        }

        static void Leave(Conn c)
        {
            if (c.group == null) return;
            List<Conn> list = groups[c.group];
            list.Remove(c);
            string pl = new JsonObject { ["op"] = "pleave", ["id"] = c.id, ["name"] = c.name }.ToJsonString();
            foreach (Conn o in list) Write(o, pl);
            if (list.Count == 0) groups.Remove(c.group);
            foreach (Waiting w in waiting.ToArray())
                if (w.endpoints.Any(e => e.Key == c && e.Value == c.group)) { Log(c, "automatch dropped " + w.uniq); waiting.Remove(w); PcountAll(); }
            c.group = null;
            c.groupName = null;
        }

        // Sends a call from the server to everyone in a group (the clients filter by the target uniq).
        static void ToGroup(string group, string fn, params object[] args)
        {
            if (group == null || !groups.TryGetValue(group, out List<Conn> list)) return;
            string line = new JsonObject { ["op"] = "call", ["fn"] = fn, ["args"] = Wire.Pack(args), ["from"] = 0, ["name"] = "SERVER" }.ToJsonString();
            foreach (Conn o in list) Write(o, line);
        }

        public static void Say(string message)
        {
            lock (sync)
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + "[server] ChatMessageFromServer " + message);
                foreach (string g in groups.Keys.ToArray()) ToGroup(g, "ChatMessageFromServer", message);
            }
        }

        static void Answer(Conn c, string fn, object[] a)
        {
            switch (fn)
            {
                case "RegisterRequest8":
                case "RegisterRequest7":
                    Log(c, fn + " " + a[24] + " loc '" + a[19] + "' lang " + a[23]);
                    ToGroup(c.group, "RegisterAnswer7", RegisterAnswer((string)a[24]));
                    break;
                case "MoveRequest2":
                case "MoveRequest":
                    string move = PickMove((string)a[3], (int)a[0] == 2 ? 2 : 1);
                    Log(c, fn + " " + a[4] + " #" + a[2] + " rules " + a[0] + " " + a[3] + " -> " + (move ?? "no legal move"));
                    if (move != null) ToGroup(c.group, "MoveAnswer", a[2], a[4], move);
                    break;
                case "ChatMessagesToServer":
                    Log(c, fn + " " + a[0]);
                    ToGroup(c.group, "ChatMessageFromServer", a[0]);
                    break;
                case "AutomachRegister":
                    Register(c, Waiting.From(a));
                    break;
                case "AutomachFeedback":
                    Log(c, fn + " " + a[0] + " " + a[2]);
                    if ((string)a[1] == "SERVER" && (string)a[2] == "cancel")
                    {
                        waiting.RemoveAll(w => w.uniq == (string)a[0]);
                        PcountAll();
                    }
                    break;
                default:
                    if (!fn.StartsWith("RxPlayerTime")) Log(c, fn);
                    break;
            }
        }

        public static object[] RegisterAnswer(string uniq)
        {
            Settings s = settings;
            return new object[] {
                0, false, true, s.automatchWait, false, true, false,            // penalty, ads before game over, automatch available, wait, rate skips ads, production, short report
                s.country, s.city, s.lang, s.lat, s.lon,                         // location
                false, false, false, false, false, false,                        // ads caching
                20f, 30f, 30f, 10f, 15f, 5f,                                     // timeouts tn, self, opponent, backup, startup delay; rate notice period
                1, 15f, 1, "1.0", 30, 30,                                        // server-side chat, lobby list timeout, latest version, disconnection timeout, powersave framerate
                0, 0, 0, 0, 0, 0, 0,                                             // ads off
                1, 1, -1,                                                        // engines ok, no level override
                uniq };
        }

        // A random legal move for the side to move, in the game's own notation; null when there is none.
        public static string PickMove(string fen, int rules)
        {
            CheckersManager.Position p = CheckersManager.FromFen(fen);
            if (p == null) return null;
            List<int[]> moves = CheckersManager.LegalMoves(p, rules);
            if (moves.Count == 0) return null;
            int[] path = moves[rnd.Next(moves.Count)];
            return CheckersManager.MoveToString(path, CheckersManager.IsCapture(path, p));
        }

        static void Register(Conn c, Waiting w)
        {
            Log(c, "AutomachRegister " + w.uniq + " elo " + w.Elo + " move " + w.moveMin + "-" + w.moveMax + " total " + w.totalMin + "-" + w.totalMax
                + " elo range " + w.eloMin + "-" + w.eloMax + " side " + w.side);
            // A late copy from the other relay after a match must not queue the player again.
            if (paired.TryGetValue(w.uniq, out DateTime t) && DateTime.UtcNow - t < TimeSpan.FromSeconds(10)) return;
            Waiting e = waiting.FirstOrDefault(x => x.uniq == w.uniq);
            if (e == null) waiting.Add(e = w);
            KeyValuePair<Conn, string> ep = new KeyValuePair<Conn, string>(c, c.group);
            if (!e.endpoints.Contains(ep)) e.endpoints.Add(ep);
            ToGroup(c.group, "AutomachFeedback", "SERVER", e.uniq, "registered");
            PcountAll();
            foreach (Waiting o in waiting.ToArray())
            {
                if (o == e || !Waiting.Meet(o, e, out int tMove, out int tTotal)) continue;
                // Asked sides are kept when they differ; otherwise the one who waited longer plays side 1.
                int sideO = (o.side == 1 || o.side == -1) && o.side == -e.side ? o.side : 1;
                Waiting host = sideO == 1 ? o : e;
                int tnet = host.raw.Length > 7 ? host.raw[6] - '0' : 1, ph = host.raw.Length > 7 ? host.raw[7] - '0' : 0;
                waiting.Remove(o);
                waiting.Remove(e);
                paired[o.uniq] = paired[e.uniq] = DateTime.UtcNow;
                Log(c, "automatch pair " + o.uniq + " (side " + sideO + ") + " + e.uniq + " move " + tMove + " total " + tTotal + " tnet " + tnet + " ph " + ph);
                StartGame(o, e.raw, tMove, tTotal, tnet, ph, sideO);
                StartGame(e, o.raw, tMove, tTotal, tnet, ph, -sideO);
                PcountAll();
                return;
            }
        }

        static void StartGame(Waiting w, string opponentRaw, int tMove, int tTotal, int tnet, int ph, int side)
        {
            foreach (string g in w.endpoints.Select(x => x.Value).Distinct())
                ToGroup(g, "AutomachStartGame", w.uniq, opponentRaw, tMove, tTotal, 0, tnet, ph, side, false);
        }

        static void PcountAll()
        {
            foreach (Waiting w in waiting)
                foreach (string g in w.endpoints.Select(x => x.Value).Distinct())
                    ToGroup(g, "AutomachPcount", w.uniq, waiting.Count);
        }
    }
}
