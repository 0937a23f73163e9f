// Stand-in for the TNet client library (not available here). Build shell; the relay work is filled in by the relays issue.
using System;
using System.Net;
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
    }

    public class List<T> : System.Collections.Generic.List<T>
    {
        public int size { get { return Count; } }
    }

    public static class Tools
    {
        public static IPAddress externalAddress { get { return IPAddress.Loopback; } }
    }

    public class TNObject : MonoBehaviour
    {
        public void Send(string rfcName, Target target, params object[] objs) { }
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
    public static TNet.List<TNet.Player> players = new TNet.List<TNet.Player>();
    public static void Connect(string address, int port) { }
    public static void Disconnect() { }
    public static void JoinChannel(int channelID, string levelName, bool persistent, int playerLimit, string password) { }
}
