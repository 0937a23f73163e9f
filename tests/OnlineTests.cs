using CheckersServer;
using Xunit;

/// <summary>
/// Two players, each in its own host process, and the server stand-in on loopback.
/// </summary>
public class OnlineTests
{
    const string Alice = "{\"lang_selected\":0,\"loc_request_tried\":1,\"userInfo_done\":1,\"player_name\":\"Alice\"}";
    const string Bob = "{\"lang_selected\":0,\"loc_request_tried\":1,\"userInfo_done\":1,\"player_name\":\"Bob\",\"opt_time_limit\":10,\"opt_checkers_rules\":2}";
    static readonly string[] ToLobby = { "press MenuManager.OnButton_Online", "wait 0.5", "press MenuManager.OnButton_Next", "wait 0.5", "press MenuManager.OnButton_Next" };

    [Fact]
    public void LobbyListsTheOtherPlayerAndServerChat()
    {
        Server.Start();
        try
        {
            using (Client a = new Client(Alice))
            using (Client b = new Client(Bob))
            {
                a.Send(ToLobby);
                b.Send(ToLobby);
                Assert.Contains("flag _u time 10m rules Russian", a.WaitFor("entry 1: Bob elo 1200"));
                Assert.Contains("time -- rules English", b.WaitFor("entry 1: Alice elo 1200"));

                Server.Say("welcome to the lobby");
                a.WaitFor("chat chatList: welcome to the lobby");

                b.Send("quit");
                a.WaitFor("entry 1:", 30, true);
            }
        }
        finally
        {
            Server.Stop();
        }
    }

    [Fact]
    public void PlayRequestDeclinedCancelledThenAccepted()
    {
        Server.Start();
        try
        {
            using (Client a = new Client(Alice))
            using (Client b = new Client(Bob))
            {
                a.Send(ToLobby);
                b.Send(ToLobby);
                a.WaitFor("entry 1: Bob");
                b.WaitFor("entry 1: Alice");

                a.Send("press MenuOnline.RequetPlay_Tx entry 1");
                Assert.Contains("label player_name: Alice", b.WaitFor("popup RequsetPlay_Rx"));
                b.Send("press MenuOnline.RequetPlay_Rx_cancell");
                a.WaitFor("label <request_declined>: Declined");

                a.Send("press MenuOnline.RequetPlay_Tx_cancell", "wait 1", "press MenuOnline.RequetPlay_Tx entry 1");
                b.WaitFor("popup RequsetPlay_Rx");
                a.Send("press MenuOnline.RequetPlay_Tx_cancell");
                b.WaitFor("popup RequsetPlay_Rx", 30, true);

                a.Send("press MenuOnline.RequetPlay_Tx entry 1");
                b.WaitFor("popup RequsetPlay_Rx");
                b.Send("press MenuOnline.RequetPlay_Rx_accept");
                // Bob hosts: Alice plays the other side, with Bob's time and rules.
                Assert.Contains("Online, rules 2", a.WaitFor("scene 1"));
                Assert.Contains("Online, rules 2", b.WaitFor("scene 1"));
                Assert.Contains("label clock_compact_1: 10:00", a.Show());
                Assert.NotEqual(Side(a.Show()), Side(b.Show()));
            }
        }
        finally
        {
            Server.Stop();
        }
    }

    static string Side(string shown)
    {
        return shown.Contains("from white") ? "white" : shown.Contains("from black") ? "black" : "none";
    }
}
