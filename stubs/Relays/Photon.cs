// Stand-in for the Photon PUN client library (not available here). Build shell; the relay work is filled in by the relays issue.
using System;
using UnityEngine;

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }
public enum PeerState { Uninitialized, PeerCreated, Connecting, Connected, Joining, Joined, Leaving, Disconnecting, ConnectedToMaster, JoinedLobby }
public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }

[AttributeUsage(AttributeTargets.Method)]
public sealed class PunRPC : Attribute { }

public class PhotonPlayer
{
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
    public void RPC(string methodName, PhotonTargets target, params object[] parameters) { }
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
    public static string playerName = string.Empty;
    public static bool connected;
    public static ConnectionState connectionState = ConnectionState.Disconnected;
    public static PeerState connectionStateDetailed = PeerState.PeerCreated;
    public static PhotonPlayer player = new PhotonPlayer { isLocal = true };
    public static PhotonPlayer[] playerList = new PhotonPlayer[0];
    public static Room room;
    public static bool ConnectToMaster(string masterServerAddress, int port, string appID, string gameVersion) { return false; }
    public static void Disconnect() { }
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) { return false; }
    public static bool LeaveRoom() { return false; }
}
