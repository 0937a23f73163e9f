/*
 * End-to-end online tests in which each Client runs one player and the Server fixture is started
 * once for the class. Clients get commands through Send, and WaitFor blocks on a line from that
 * client and returns text the assertions search. The players meet in the lobby and read server
 * chat. They send, decline, cancel and accept play requests. Then they play a game with moves,
 * chat, draw offers, rematches and resignation, checking clocks, elo and saved prefs. Side reads
 * each client's colour from what Show returns.
 */
using CheckersServer;
using Xunit;

/// <summary>
/// Two players, each in its own host process, and the server stand-in on loopback.
/// </summary>
public class OnlineTests : IClassFixture<RelayServerFixture>
{
    /// <summary>
    /// Preferences each client starts from; the second player also sets a 10-minute limit and rules
    /// 2, which its lobby entry shows as Russian, while the first keeps the defaults shown as no
    /// limit and English.
    /// </summary>
    const string Alice = "{\"lang_selected\":0,\"loc_request_tried\":1,\"userInfo_done\":1,\"player_name\":\"Alice\"}";
    const string Bob = "{\"lang_selected\":0,\"loc_request_tried\":1,\"userInfo_done\":1,\"player_name\":\"Bob\",\"opt_time_limit\":10,\"opt_checkers_rules\":2}";

    [Fact]
    public void LobbyListsTheOtherPlayerAndServerChat()
    {
        using (Client a = new Client(Alice))
        using (Client b = new Client(Bob))
        {
            a.Send(Clients.ToLobby);
            b.Send(Clients.ToLobby);
            // Each entry carries the other player's own settings, and both players start at elo
            // 1200.
            Assert.Contains("time 10m rules Russian", a.WaitFor("entry 1: Bob elo 1200"));
            Assert.Contains("time -- rules English", b.WaitFor("entry 1: Alice elo 1200"));

            Server.Say("welcome to the lobby");
            a.WaitFor("chat chatList: welcome to the lobby");

            b.Send("quit");
            // With true the wait is for the line to be gone: after the second player quits, its
            // entry must leave the first player's list within 30 seconds.
            a.WaitFor("entry 1:", 30, true);
        }
    }

    [Fact]
    public void PlayRequestDeclinedCancelledThenAccepted()
    {
        using (Client a = new Client(Alice))
        using (Client b = new Client(Bob))
        {
            a.Send(Clients.ToLobby);
            b.Send(Clients.ToLobby);
            a.WaitFor("entry 1: Bob");
            b.WaitFor("entry 1: Alice");

            a.Send("press MenuOnline.RequetPlay_Tx entry 1");
            Assert.Contains("label player_name: Alice", b.WaitFor("popup RequsetPlay_Rx"));
            b.Send("press MenuOnline.RequetPlay_Rx_cancell");
            a.WaitFor("label <request_declined>: Declined");

            // The declined request is cancelled, and after a one-second pause a new one is sent;
            // cancelling that one must withdraw the popup on the receiving side.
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
            // The clock read with index 1 must be 580 to 600 seconds, that is, the host's 10
            // minutes less at most 20 seconds already run.
            Assert.InRange(Clients.Clock(a.Show(), 1), 580, 600);
            Assert.NotEqual(Side(a.Show()), Side(b.Show()));
        }
    }

    [Fact]
    public void OnlineGameMovesChatDrawResignAndRematch()
    {
        using (Client a = new Client(Alice))
        using (Client b = new Client(Bob))
        {
            Clients.Paired(a, b);
            // Russian rules: white moves first.
            Client white = Side(a.Show()) == "white" ? a : b, black = white == a ? b : a;
            // A move is two taps, origin square then target square.
            white.Send("tap 21", "wait 0.3", "tap 17");
            black.WaitFor("black to move, last move 21-17");
            // After one move, the black clock on one client and the white clock on the other must
            // agree within two seconds.
            Assert.InRange(Clients.Clock(black.Show(), 1) - Clients.Clock(white.Show(), 0), -2, 2);

            white.Send("press PlayMenuManager.OnButtonChatBox", "set PlayMenuManager.chatbox_input hi black", "press PlayMenuManager.OnButtonChatSend");
            black.Send("press PlayMenuManager.OnButtonChatBox", "set PlayMenuManager.chatbox_input hi white", "press PlayMenuManager.OnButtonChatSend");
            white.WaitFor("chat chatbox_textList: hi white");
            black.WaitFor("chat chatbox_textList: hi black");

            // The first draw offer is rejected; the player resumes, pauses and offers again, and
            // that offer is accepted, ending the game with outcome 0 for both.
            white.Send("press PlayMenuManager.OnButtonPause", "press PlayMenuManager.OnButtonOfferDraw");
            black.WaitFor("open: draw request in");
            black.Send("press PlayMenuManager.OnButtonDrawReject");
            white.WaitFor("open: draw rejected");
            white.Send("press PlayMenuManager.OnButtonResume", "press PlayMenuManager.OnButtonPause", "press PlayMenuManager.OnButtonOfferDraw");
            black.WaitFor("open: draw request in");
            black.Send("press PlayMenuManager.OnButtonDrawAccept");
            white.WaitFor("game over DRAW_AGREEMENT outcome 0");
            black.WaitFor("game over DRAW_AGREEMENT outcome 0");

            // A rematch swaps the sides.
            white.Send("press PlayMenuManager.OnButtonRematchOffer");
            black.WaitFor("open: rematch request in");
            black.Send("press PlayMenuManager.OnButtonRematchAccept");
            // Each client now waits for the other colour, so the sides have swapped.
            white.WaitFor("from black");
            black.WaitFor("from white");

            // The client that began as white resigns; from 1200 each, the winner rises to 1216 and
            // the loser falls to 1184, and the loss count and new elo both reach the saved prefs.
            white.Send("press PlayMenuManager.OnButtonPause", "press PlayMenuManager.OnButtonResign");
            black.WaitFor("game over OPPONENT_RESIGNED outcome 1");
            white.WaitFor("game over PLAYER_RESIGNED outcome -1");
            Assert.Contains("label elo_value: 1216", black.WaitFor("label elo_value"));
            Assert.Contains("label elo_value: 1184", white.WaitFor("label elo_value"));
            Assert.Contains("\"looses_online\":1", white.Prefs);
            Assert.Contains("\"elo\":1216", black.Prefs);

            white.Send("press PlayMenuManager.OnButtonRematchOffer");
            black.WaitFor("open: rematch request in");
            black.Send("press PlayMenuManager.OnButtonRematchReject");
            // Rejecting leaves the rejecting side on its game-over screen with the rematch button
            // greyed, while the offering side sees a rejection.
            Assert.Contains("rematch button greyed", black.WaitFor("game over"));
            white.WaitFor("open: rematch rejected");
        }
    }

    [Fact]
    public void OpponentGoneShowsTheBarThenEndsTheGame()
    {
        using (Client a = new Client(Alice))
        {
            // Leaving the inner using disposes the second client mid-game; the remaining player
            // must see the reconnection bar within 40 seconds and a disconnect win within 60.
            using (Client b = new Client(Bob))
            {
                Clients.Paired(a, b);
            }
            a.WaitFor("open: opponent's reconnection bar", 40);
            a.WaitFor("game over OPPONENT_DISCONNECTED outcome 1", 60);
            a.WaitFor("info2_DISCONNECTED");
        }
    }

    static string Side(string shown)
    {
        return shown.Contains("from white") ? "white" : shown.Contains("from black") ? "black" : "none";
    }
}
