// Stand-in for the TNet client library (not available here): a small working replacement of the members
// the game calls. It talks to the game server stand-in (stubs/Server) over loopback TCP (wire format in
// Wire.cs); what arrives is delivered on the main thread at the start of each frame (Runtime.BeforeUpdate),
// and the TNet events are broadcast to behaviours as TNet does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using RelayWire;
using UnityEngine;

namespace TNet
{
    public enum Target { All, Others, Host, AllSaved, OthersSaved }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RFC : Attribute { }

    public class Player
    {
        public int id;
        public string name;
        public Player(string name) { this.name = name; }
        public Player(int id, string name) { this.id = id; this.name = name; }
    }

    public class List<T> : System.Collections.Generic.List<T>
    {
        public int size { get { return Count; } }
    }

    public static class Tools
    {
        // This machine's own address: the first IPv4 address of an interface that is up, else loopback.
        public static IPAddress externalAddress
        {
            // Unlike TNet, whose externalAddress is the public address learned from an outside
            // service, this reads local interfaces only, so behind a router it gives the private
            // address.
            get
            {
                try
                {
                    foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (n.OperationalStatus != OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                        foreach (UnicastIPAddressInformation a in n.GetIPProperties().UnicastAddresses)
                            if (a.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a.Address)) return a.Address;
                    }
                }
                catch (Exception) { }
                return IPAddress.Loopback;
            }
        }
    }

    public class TNObject : MonoBehaviour
    {
        // All runs the call here at once and sends it to the others in the channel; Others only sends.
        public void Send(string rfcName, Target target, params object[] objs)
        {
            // The message carries no target, so Host and the saved targets are sent like Others,
            // and Host is not run locally even on the channel host; TNet delivers Host calls only
            // to the host and keeps saved calls for later joiners.
            if (target == Target.All || target == Target.AllSaved) TNManager.Execute(rfcName, (object[])objs.Clone());
            TNManager.SendCall(rfcName, objs);
        }
    }
}

public class TNBehaviour : MonoBehaviour
{
    public TNet.TNObject tno { get { return GetComponent<TNet.TNObject>() ?? gameObject.AddComponent<TNet.TNObject>(); } }
}

public static class TNManager
{
    public static string playerName = string.Empty;
    public static int channelID;
    public static bool isConnected, isInChannel, isJoiningChannel, isTryingToConnect;
    // The other players in the channel (not this one), as TNet keeps them.
    public static TNet.List<TNet.Player> players = new TNet.List<TNet.Player>();
    public static int playerID;

    static Link link;
    static int joining;
    static readonly List<Action> pending = new List<Action>();

    static TNManager() { Runtime.BeforeUpdate += Pump; }

    public static void Connect(string address, int port)
    {
        Disconnect();
        isTryingToConnect = true;
        link = new Link(address, port, new JsonObject { ["op"] = "hello", ["name"] = playerName });
    }

    public static void Disconnect()
    {
        if (link == null) return;
        link.Close();
        link = null;
        bool wasConnected = isConnected, wasInChannel = isInChannel;
        Reset();
        if (wasInChannel) pending.Add(() => Runtime.Broadcast("OnNetworkLeaveChannel"));
        if (wasConnected) pending.Add(() => Runtime.Broadcast("OnNetworkDisconnect"));
    }

    public static void JoinChannel(int channelID, string levelName, bool persistent, int playerLimit, string password)
    {
        // levelName, persistent, playerLimit and password are ignored, so no level is loaded and
        // no limit or password is enforced, unlike TNet.
        if (!isConnected) return;
        isJoiningChannel = true;
        joining = channelID;
        link.Send(new JsonObject { ["op"] = "join", ["group"] = channelID.ToString() });
    }

    static void Reset()
    {
        isConnected = isInChannel = isJoiningChannel = isTryingToConnect = false;
        channelID = 0;
        players.Clear();
    }

    internal static void SendCall(string fn, object[] args)
    {
        if (link != null && isInChannel) link.Send(new JsonObject { ["op"] = "call", ["fn"] = fn, ["args"] = Wire.Pack(args) });
    }

    // Calls the [RFC] method by name on every active TNBehaviour.
    internal static void Execute(string fn, object[] args)
    {
        // Matches by name only, on every active object; TNet runs an RFC only on the TNObject
        // whose id it was sent for.
        foreach (GameObject g in Runtime.Objects)
        {
            if (!g || !g.activeInHierarchy) continue;
            foreach (TNBehaviour b in g.GetComponentsInChildren<TNBehaviour>())
            {
                if (b.gameObject != g) continue;
                MethodInfo m = Runtime.FindMethod(b.GetType(), fn, args.Length);
                if (m != null && m.IsDefined(typeof(TNet.RFC), true)) Wire.Invoke(b, m, (object[])args.Clone());
            }
        }
    }

    static void Pump()
    {
        Action[] now = pending.ToArray();
        pending.Clear();
        foreach (Action a in now) a();
        while (link != null && link.TryTake(out JsonObject m)) Handle(m);
    }

    static void Handle(JsonObject m)
    {
        switch ((string)m["op"])
        {
            case "fail":
                link = null;
                Reset();
                Runtime.Broadcast("OnNetworkConnect", false, (string)m["msg"]);
                break;
            case "closed":
                link.Close();
                link = null;
                bool inChannel = isInChannel;
                Reset();
                if (inChannel) Runtime.Broadcast("OnNetworkLeaveChannel");
                Runtime.Broadcast("OnNetworkDisconnect");
                break;
            case "hello":
                playerID = (int)m["id"];
                isTryingToConnect = false;
                isConnected = true;
                Runtime.Broadcast("OnNetworkConnect", true, (string)null);
                break;
            case "joined":
                bool wasIn = isInChannel;
                channelID = int.Parse((string)m["group"]);
                isInChannel = true;
                isJoiningChannel = false;
                players.Clear();
                foreach (JsonNode p in m["players"].AsArray()) players.Add(new TNet.Player((int)p["id"], (string)p["name"]));
                if (wasIn) Runtime.Broadcast("OnNetworkLeaveChannel");
                Runtime.Broadcast("OnNetworkJoinChannel", true, (string)null);
                break;
            case "pjoin":
                if (!isInChannel) break;
                TNet.Player pj = new TNet.Player((int)m["id"], (string)m["name"]);
                players.Add(pj);
                Runtime.Broadcast("OnNetworkPlayerJoin", pj);
                break;
            case "pleave":
                if (!isInChannel) break;
                TNet.Player pl = players.FirstOrDefault(x => x.id == (int)m["id"]) ?? new TNet.Player((int)m["id"], (string)m["name"]);
                players.Remove(pl);
                Runtime.Broadcast("OnNetworkPlayerLeave", pl);
                break;
            case "call":
                if (isInChannel) Execute((string)m["fn"], Wire.Unpack(m["args"]?.AsArray()));
                break;
        }
    }
}
