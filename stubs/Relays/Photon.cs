// Stand-in for the Photon PUN client library (not available here): a small working replacement of the
// members the game calls. Whatever region host ConnectToMaster is given, it connects to the game server
// stand-in (stubs/Server) at PHOTON_SERVER_ADDRESS (default 127.0.0.1) on the given port (wire format in
// Wire.cs; rooms are kept apart per region host). What arrives is delivered on the main thread at the start
// of each frame (Runtime.BeforeUpdate), and the PUN callbacks are broadcast to behaviours as PUN does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using RelayWire;
using UnityEngine;

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }
public enum PeerState { Uninitialized, PeerCreated, Connecting, Connected, Joining, Joined, Leaving, Disconnecting, ConnectedToMaster, JoinedLobby }
public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }

[AttributeUsage(AttributeTargets.Method)]
public sealed class PunRPC : Attribute { }

public class PhotonPlayer
{
    public int ID;
    public string name;
    public bool isLocal;
}

public class PhotonMessageInfo
{
    public PhotonPlayer sender;
}

public class Room
{
    public string name;
}

public class RoomOptions
{
    public bool isVisible = true;
    public byte maxPlayers;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class PhotonView : MonoBehaviour
{
    // All runs the call here at once and sends it to the others in the room; Others only sends.
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (PhotonNetwork.room == null) { Debug.LogWarning("RPC " + methodName + " not sent: not in a room"); return; }
        // MasterClient and the buffered targets get no special handling: the message carries no
        // target or buffer flag, and MasterClient is not run locally even when this client is
        // master, unlike PUN.
        if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered)
            PhotonNetwork.Execute(methodName, (object[])parameters.Clone(), PhotonNetwork.player);
        PhotonNetwork.SendCall(methodName, parameters);
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

public static class PhotonNetwork
{
    public static PhotonPlayer player = new PhotonPlayer { isLocal = true, name = string.Empty };
    public static string playerName { get { return player.name; } set { player.name = value ?? string.Empty; } }
    public static bool connected;
    public static ConnectionState connectionState = ConnectionState.Disconnected;
    public static PeerState connectionStateDetailed = PeerState.PeerCreated;
    // The players in the room, this one included.
    public static PhotonPlayer[] playerList = new PhotonPlayer[0];
    public static Room room;

    static Link link;
    static readonly List<Action> pending = new List<Action>();

    static PhotonNetwork() { Runtime.BeforeUpdate += Pump; }

    public static string ServerAddress
    {
        get { string a = Environment.GetEnvironmentVariable("PHOTON_SERVER_ADDRESS"); return string.IsNullOrEmpty(a) ? "127.0.0.1" : a; }
    }

    public static bool ConnectToMaster(string masterServerAddress, int port, string appID, string gameVersion)
    {
        if (link != null) return false;
        connectionState = ConnectionState.Connecting;
        connectionStateDetailed = PeerState.Connecting;
        // appID and gameVersion are ignored; PUN uses them to pick the application and keep game
        // versions apart.
        link = new Link(ServerAddress, port, new JsonObject { ["op"] = "hello", ["name"] = playerName, ["region"] = masterServerAddress ?? string.Empty });
        return true;
    }

    public static void Disconnect()
    {
        if (link == null) return;
        link.Close();
        link = null;
        bool wasConnected = connected, wasInRoom = room != null;
        Reset();
        if (wasInRoom) pending.Add(() => Runtime.Broadcast("OnLeftRoom"));
        if (wasConnected) pending.Add(() => Runtime.Broadcast("OnDisconnectedFromPhoton"));
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        // roomOptions and typedLobby are ignored, so maxPlayers and isVisible have no effect here,
        // unlike PUN.
        if (!connected || room != null || connectionStateDetailed == PeerState.Joining) return false;
        connectionStateDetailed = PeerState.Joining;
        link.Send(new JsonObject { ["op"] = "join", ["group"] = roomName });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (room == null) return false;
        link.Send(new JsonObject { ["op"] = "leave" });
        room = null;
        playerList = new PhotonPlayer[0];
        // Stays on the same server, so no OnConnectedToMaster follows; PUN returns to the master
        // server after leaving and reports that again.
        connectionStateDetailed = PeerState.ConnectedToMaster;
        pending.Add(() => Runtime.Broadcast("OnLeftRoom"));
        return true;
    }

    static void Reset()
    {
        connected = false;
        connectionState = ConnectionState.Disconnected;
        connectionStateDetailed = PeerState.PeerCreated;
        room = null;
        playerList = new PhotonPlayer[0];
    }

    internal static void SendCall(string fn, object[] args)
    {
        if (link != null && room != null) link.Send(new JsonObject { ["op"] = "call", ["fn"] = fn, ["args"] = Wire.Pack(args) });
    }

    // Calls the [PunRPC] method by name on the behaviours of every active PhotonView's object, adding a
    // PhotonMessageInfo when the method takes one last.
    internal static void Execute(string fn, object[] args, PhotonPlayer sender)
    {
        // Matches by method name only, on every object with a PhotonView; PUN runs an RPC only on
        // the PhotonView it was sent from, found by view ID.
        foreach (GameObject g in Runtime.Objects)
        {
            if (!g || !g.activeInHierarchy || g.GetComponent<PhotonView>() == null) continue;
            foreach (UnityEngine.MonoBehaviour b in g.GetComponentsInChildren<UnityEngine.MonoBehaviour>())
            {
                if (b.gameObject != g) continue;
                object[] call = (object[])args.Clone();
                MethodInfo m = Runtime.FindMethod(b.GetType(), fn, args.Length + 1);
                if (m != null && m.GetParameters().Last().ParameterType == typeof(PhotonMessageInfo))
                    call = call.Append(new PhotonMessageInfo { sender = sender }).ToArray();
                else m = Runtime.FindMethod(b.GetType(), fn, args.Length);
                if (m != null && m.IsDefined(typeof(PunRPC), true)) Wire.Invoke(b, m, call);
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

    static PhotonPlayer Find(JsonObject m)
    {
        int id = (int)m["id"];
        return playerList.FirstOrDefault(p => p.ID == id) ?? new PhotonPlayer { ID = id, name = (string)m["name"] };
    }

    static void Handle(JsonObject m)
    {
        switch ((string)m["op"])
        {
            case "fail":
                link = null;
                Reset();
                // Only logs: no OnFailedToConnectToPhoton is broadcast, unlike PUN.
                Debug.Log("Photon connect failed: " + (string)m["msg"]);
                break;
            case "closed":
                link.Close();
                link = null;
                bool inRoom = room != null;
                Reset();
                if (inRoom) Runtime.Broadcast("OnLeftRoom");
                Runtime.Broadcast("OnDisconnectedFromPhoton");
                break;
            case "hello":
                player.ID = (int)m["id"];
                connected = true;
                connectionState = ConnectionState.Connected;
                connectionStateDetailed = PeerState.ConnectedToMaster;
                Runtime.Broadcast("OnConnectedToMaster");
                break;
            case "joined":
                // No OnCreatedRoom is broadcast, even if this join created the room, unlike PUN.
                room = new Room { name = (string)m["group"] };
                connectionStateDetailed = PeerState.Joined;
                List<PhotonPlayer> list = new List<PhotonPlayer> { player };
                foreach (JsonNode p in m["players"].AsArray()) list.Add(new PhotonPlayer { ID = (int)p["id"], name = (string)p["name"] });
                playerList = list.ToArray();
                Runtime.Broadcast("OnJoinedRoom");
                break;
            case "pjoin":
                if (room == null) break;
                PhotonPlayer pj = new PhotonPlayer { ID = (int)m["id"], name = (string)m["name"] };
                playerList = playerList.Append(pj).ToArray();
                Runtime.Broadcast("OnPhotonPlayerConnected", pj);
                break;
            case "pleave":
                if (room == null) break;
                PhotonPlayer pl = Find(m);
                playerList = playerList.Where(p => p != pl).ToArray();
                Runtime.Broadcast("OnPhotonPlayerDisconnected", pl);
                break;
            case "call":
                if (room == null) break;
                JsonObject from = new JsonObject { ["id"] = (int)m["from"], ["name"] = (string)m["name"] };
                Execute((string)m["fn"], Wire.Unpack(m["args"]?.AsArray()), Find(from));
                break;
        }
    }
}
