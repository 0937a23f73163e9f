/*
 * Runs automatch end to end with two Client processes and the RelayServerFixture shared by the
 * class. Each player goes from the lobby into automatch with the top of its rating range set to 1.
 * The tests then read what each process prints to check that the players are paired, or that they
 * are not.
 */
using CheckersServer;
using Xunit;

/// <summary>
/// Automatch with two players in their own host processes and the server stand-in.
/// </summary>
public class AutomatchTests : IClassFixture<RelayServerFixture>
{
    const string Player = "{\"lang_selected\":0,\"loc_request_tried\":1,\"userInfo_done\":1,\"player_name\":\"P\"}";

    /// <summary>
    /// Sends the lobby steps and waits for the online menu. It then opens automatch and moves on
    /// with the slider's upper bound at 1. The waits between presses let each screen open before
    /// the next press arrives.
    /// </summary>
    static void Wait(Client c)
    {
        c.Send(Clients.ToLobby);
        c.WaitFor("screen OnlineMenu");
        c.Send("wait 2", "press MenuManager.OnButtonAutomatch", "wait 0.5", "set MenuAutomatch.elo_slider_max 1", "press MenuManager.OnButton_Next");
    }

    [Fact]
    public void PlayersWhoseRangesMeetArePairedIntoOneGame()
    {
        using (Client a = new Client(Player))
        using (Client b = new Client(Player))
        {
            Wait(a);
            // a is already searching on the second automatch screen before b starts.
            a.WaitFor("screen Automatch2");
            Wait(b);
            // Each sees the count rise and the other's row, then the game.
            b.WaitFor("label lbPcount: 2");
            Assert.Contains("Online, rules 1", a.WaitFor("scene 1"));
            b.WaitFor("scene 1");
            // Which process gets black isn't fixed, so it is picked by what show prints. The other
            // process is white.
            Client black = a.Show().Contains("from black") ? a : b, white = black == a ? b : a;
            Assert.Contains("from white", white.Show());
            black.Send("tap 9", "wait 0.3", "tap 13");
            white.WaitFor("white to move, last move 9-13");
        }
    }

    [Fact]
    public void APlayerWhoWentBackIsNotPaired()
    {
        using (Client a = new Client(Player))
        using (Client b = new Client(Player))
        {
            Wait(a);
            a.WaitFor("screen Automatch2");
            a.Send("wait 1", "press MenuManager.OnButton_Back");
            a.WaitFor("screen Automatch1");
            Wait(b);
            b.WaitFor("label lbPcount: 1");
            // Four seconds of real time, so that a pairing, if one were made, would have time to
            // show.
            System.Threading.Thread.Sleep(4000);
            Assert.Contains("screen Automatch2", b.Show());
            Assert.Contains("screen Automatch1", a.Show());
        }
    }
}
