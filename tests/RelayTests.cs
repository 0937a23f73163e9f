/*
 * Tests the client's registration with the server and speaks the server's wire protocol directly.
 * RelayServerFixture starts Server once for the test class and stops it afterwards. The
 * registration test builds a client scene and suspends one network at a time. It checks that the
 * client keeps retrying while the server is down and then stores the server's values. Clean resets
 * the static state that scenes share. The other tests use bare Link clients. Join does the hello
 * and join handshake, and Call sends a function call with packed arguments. Next and Await poll
 * incoming messages until one matches or the time runs out.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using CheckersServer;
using RelayWire;
using UnityEngine;
using Xunit;

public class RelayServerFixture : IDisposable
{
    public RelayServerFixture() { Server.Start(); }
    public void Dispose() { Server.Stop(); }
}

public class RelayTests : IClassFixture<RelayServerFixture>
{
    const string Region = "app-eu.exitgamescloud.com";

    [Fact]
    public void ClientRegistersOverEachRelayWithTheServersValues()
    {
        // Server settings, the prefs path and Rethrow are static and shared by all tests, so they
        // are saved here and put back in finally.
        Settings settings = Server.settings;
        string prefs = PlayerPrefs.path;
        bool rethrow = Runtime.Rethrow;
        Server.settings = new Settings { country = "de", city = "Berlin", lat = 52.5f, lon = 13.4f };
        // A fresh temporary prefs file keeps this test from reading or overwriting any other run's
        // prefs.
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "relay-test-" + Guid.NewGuid().ToString("N") + ".json");
        Clean();
        try
        {
            Runtime.BeginScene();
            new GameObject("NetConnector").AddComponent<NetConnector>().DEVELOPER_MODE = false;
            new GameObject("NetworkManager").AddComponent<NetworkManager>();
            new GameObject("PhotonNetworkManager").AddComponent<PhotonNetworkManager>();
            new GameObject("RFC_Manager").AddComponent<RFC_Manager>();
            Runtime.EndScene();
            Runtime.Rethrow = true;

            // Photon only (TNet held off): the main menu's call starts registration.
            NetConnector.instance.SetNetConnection(NetConnector.ConnectionType.DISCONNECTED);
            NetworkManager.instance.suspend = true;
            RegistersOnceServerIsUp("Photon");
            // Location comes from the Settings given to the server above; automatch, server-side
            // chat and both timeouts are values the client stored on registering.
            Assert.Equal("de", SessionManager.GetLocationCode());
            Assert.Equal("Berlin", SessionManager.GetLocCity());
            Assert.True(SessionManager.automach_available);
            Assert.Equal(1, SessionManager.chat_useServerside);
            Assert.Equal(20f, SessionManager.GetDisconnectionTimeoutTn());
            Assert.Equal(10f, SessionManager.GetBackupTimeout());
            Assert.Equal(NetConnector.ConnectionType.DISCONNECTED, NetConnector.instance.GetConnectionType());

            // TNet only (Photon held off), through game-server.example on the main port.
            SessionManager.registered = false;
            NetConnector.instance.SetNetConnection(NetConnector.ConnectionType.DISCONNECTED);
            PhotonNetworkManager.instance.suspend = true;
            RegistersOnceServerIsUp("TNet");
        }
        finally
        {
            Runtime.Rethrow = rethrow;
            Server.settings = settings;
            // The temporary file is deleted while the path still points at it, then the earlier
            // path is restored and Clean rereads prefs from there.
            File.Delete(PlayerPrefs.path);
            PlayerPrefs.path = prefs;
            Clean();
        }
    }

    // The client keeps retrying while the server is down and registers once it is up.
    static void RegistersOnceServerIsUp(string relay)
    {
        Server.Stop();
        // With the server stopped, three seconds of frames must pass without registering; finally
        // restarts the server even when this assert fails, so later steps and tests still have it.
        try { Assert.False(RunFrames(() => SessionManager.registered, 3), "registered with the server down"); }
        finally { Server.Start(); }
        // Once the server is back, up to 20 seconds of frames are allowed for a retry to succeed.
        Assert.True(RunFrames(() => SessionManager.registered), "no registration over " + relay);
    }

    // One client scene at a time: drops what other tests left (objects, their delayed calls, the
    // relay connections and the registration) and reads the prefs file again.
    static void Clean()
    {
        TNManager.Disconnect();
        PhotonNetwork.Disconnect();
        foreach (GameObject g in Runtime.Objects) UnityEngine.Object.Destroy(g);
        bool rethrow = Runtime.Rethrow;
        Runtime.Rethrow = false;
        // One frame of 1000 is run with Rethrow off, so whatever is left to run then cannot fail
        // this test; the earlier Rethrow is put back after.
        Runtime.Frame(1000f);
        Runtime.Rethrow = rethrow;
        // Singletons are cleared so the next scene's components set them anew instead of finding
        // destroyed ones.
        NetConnector.instance = null; NetworkManager.instance = null; PhotonNetworkManager.instance = null; RFC_Manager.instance = null;
        SessionManager.registered = SessionManager.automach_available = false;
        SessionManager.chat_useServerside = 0;
        PlayerPrefs.Reload();
        SessionManager.Load();
    }

    [Fact]
    public void ServerAnswersMoveRequestWithLegalMoveAndRelaysServerChat()
    {
        // One link joins a TNet channel and one joins the Photon lobby room; a link's name is what
        // the server sees as that player.
        Link tn = Join(6227, "3", "MOVEx1320000"), ph = Join(Server.PhotonPort, "Lobby", "CHATx1320000");
        foreach (string fen in new[] { CheckersManager.ToFen(CheckersManager.InitialPosition(1)), "W:W22,K30:B18,K3" })
        {
            for (int rules = 1; rules <= 2; rules++)
            {
                // The answer must echo the 9 and the caller's tag, and its move must be among the
                // legal moves for that position and rules, written with x when it captures.
                Call(tn, "MoveRequest2", rules, 1500, 9, fen, "MOVEx132", 0, "");
                object[] a = Await(tn, "MoveAnswer");
                Assert.Equal(9, a[0]);
                Assert.Equal("MOVEx132", a[1]);
                CheckersManager.Position p = CheckersManager.FromFen(fen);
                Assert.Contains((string)a[2], CheckersManager.LegalMoves(p, rules).Select(m => CheckersManager.MoveToString(m, CheckersManager.IsCapture(m, p))));
                Assert.Equal(fen.Contains("B18"), ((string)a[2]).Contains("x")); // 22x15 is forced there
            }
        }
        // Server chat sent over either network comes back on the same link.
        Call(ph, "ChatMessagesToServer", "hi all");
        Assert.Equal("hi all", Await(ph, "ChatMessageFromServer")[0]);
        Call(tn, "ChatMessagesToServer", "hi tnet");
        Assert.Equal("hi tnet", Await(tn, "ChatMessageFromServer")[0]);
        tn.Close(); ph.Close();
    }

    [Fact]
    public void AutomatchPairsMeetingRangesWithOppositeSidesOnly()
    {
        // Raw names: uniq (8; char 6 TNet game port id, char 7 Photon region), elo (4), the rest.
        string rawA = "AAAAx132" + "1500" + new string('0', 76), rawB = "BBBBx141" + "1300" + new string('0', 76);
        string rawC = "CCCCx150" + "1200" + new string('0', 76), rawD = "DDDDx150" + "1200" + new string('0', 76);
        Link a = Join(6127, "1", rawA), c = Join(6127, "1", rawC), b = Join(Server.PhotonPort, "Automach", rawB), d = Join(6127, "1", rawD);

        // After the raw name come move time min and max, total time min and max, and elo min and
        // max; A's elo range of 0 to 0 takes any opponent.
        Call(a, "AutomachRegister", rawA, 0, 5, 5, 10, 0, 0, 0, 1, false);
        Assert.Equal(new object[] { "SERVER", "AAAAx132", "registered" }, Await(a, "AutomachFeedback", 5000, x => (string)x[1] == "AAAAx132"));
        // C's total time (20-30) does not meet A's (5-10): both wait.
        Call(c, "AutomachRegister", rawC, 0, 5, 20, 30, 0, 0, 0, 1, false);
        // A player count of 2 shows A and C both waiting.
        Assert.NotNull(Await(c, "AutomachPcount", 5000, x => (string)x[0] == "CCCCx150" && (int)x[1] == 2));
        // B (over Photon) meets A: move 2-10 and total 0-15 overlap A's, A's elo 1500 is in B's 1400-1600.
        Call(b, "AutomachRegister", rawB, 2, 10, 0, 15, 1400, 1600, 0, 1, false);
        object[] sa = Await(a, "AutomachStartGame", 5000, x => (string)x[0] == "AAAAx132");
        object[] sb = Await(b, "AutomachStartGame", 5000, x => (string)x[0] == "BBBBx141");
        // Both sides get 2 and 5, the overlap of the move ranges 0-5 and 2-10, and each gets the
        // other's raw name, with 1 for A and -1 for B.
        Assert.Equal(new object[] { "AAAAx132", rawB, 2, 5, 0, 3, 2, 1, false }, sa);
        Assert.Equal(new object[] { "BBBBx141", rawA, 2, 5, 0, 3, 2, -1, false }, sb);
        Assert.Null(Await(c, "AutomachStartGame", 500, x => (string)x[0] == "CCCCx150"));

        // C cancels; D, whose ranges meet C's, then waits alone.
        Call(c, "AutomachFeedback", "CCCCx150", "SERVER", "cancel");
        Call(c, "ChatMessagesToServer", "after cancel");
        Assert.NotNull(Await(c, "ChatMessageFromServer"));
        Call(d, "AutomachRegister", rawD, 0, 5, 20, 30, 0, 0, 0, 1, false);
        // A count of 1 means D waits alone, so C's entry is gone.
        Assert.NotNull(Await(d, "AutomachPcount", 5000, x => (string)x[0] == "DDDDx150" && (int)x[1] == 1));
        Assert.Null(Await(d, "AutomachStartGame", 500, x => (string)x[0] == "DDDDx150"));
        Assert.Null(Await(c, "AutomachStartGame", 100, x => (string)x[0] == "CCCCx150"));

        // An elo outside the other's range does not meet; a max of 0 or the full range takes any.
        Waiting w1 = Waiting.From(new object[] { rawA, 0, 5, 0, 10, 1600, 1700, 0, 1, false });
        Waiting w2 = Waiting.From(new object[] { rawB, 0, 5, 0, 10, 850, 2800, 0, 1, false });
        Assert.False(Waiting.Meet(w1, w2, out _, out _));
        w1.eloMax = 0;
        Assert.True(Waiting.Meet(w1, w2, out _, out _));
        a.Close(); b.Close(); c.Close(); d.Close();
    }

    static bool RunFrames(Func<bool> done, int s = 20)
    {
        // Each pass runs one 0.05 frame and then checks done, sleeping 50 ms between passes until
        // s seconds of wall time have gone by.
        for (DateTime end = DateTime.UtcNow.AddSeconds(s); DateTime.UtcNow < end; Thread.Sleep(50))
        {
            Runtime.Frame(0.05f);
            if (done()) return true;
        }
        return false;
    }

    // A bare wire client: hello, then join the channel (TNet port) or room (Photon).
    static Link Join(int port, string group, string name)
    {
        // The hello carries the name and a fixed region; each reply is asserted before the next
        // step, so a failed handshake stops the test here.
        Link l = new Link("127.0.0.1", port, new JsonObject { ["op"] = "hello", ["name"] = name, ["region"] = Region });
        Assert.NotNull(Next(l, "hello"));
        l.Send(new JsonObject { ["op"] = "join", ["group"] = group });
        Assert.NotNull(Next(l, "joined"));
        return l;
    }

    static void Call(Link l, string fn, params object[] args)
    {
        // A remote call is a call op naming the function, with its arguments packed by Wire.
        l.Send(new JsonObject { ["op"] = "call", ["fn"] = fn, ["args"] = Wire.Pack(args) });
    }

    static JsonObject Next(Link l, string op, int ms = 5000, Func<JsonObject, bool> ok = null)
    {
        // Each pass drains every queued message and drops those that do not match, so a later wait
        // cannot see them; it sleeps 10 ms between passes and returns null after the deadline.
        for (DateTime end = DateTime.UtcNow.AddMilliseconds(ms); DateTime.UtcNow < end; Thread.Sleep(10))
            while (l.TryTake(out JsonObject m))
                if ((string)m["op"] == op && (ok == null || ok(m))) return m;
        return null;
    }

    static object[] Await(Link l, string fn, int ms = 5000, Func<object[], bool> ok = null)
    {
        // The filter sees unpacked arguments, and the null on timeout lets tests assert that a
        // call does not arrive.
        JsonObject m = Next(l, "call", ms, x => (string)x["fn"] == fn && (ok == null || ok(Wire.Unpack(x["args"].AsArray()))));
        return m == null ? null : Wire.Unpack(m["args"].AsArray());
    }
}
