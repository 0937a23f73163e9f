using CheckersServer;
using Xunit;

/// <summary>
/// One player against the AI, whose moves come from the server stand-in.
/// </summary>
public class AiCloudTests
{
    // White against the AI: English rules give the AI (black) the first move.
    const string White = "{\"lang_selected\":0,\"loc_request_tried\":1,\"opt_side\":1,\"opt_checkers_rules\":1}";
    static readonly string[] ToGame = { "press MenuManager.OnButton_1P", "wait 0.5", "press MenuManager.OnButton_Next", "wait 0.5", "press MenuManager.OnButton_Next" };

    // White plays 22-18 and the AI answers, often before a show could see black to move.
    static void MoveAndAwaitTheAI(Client c, int seconds)
    {
        c.Send("tap 22", "wait 0.3", "tap 18");
        string shown = c.WaitFor("white to move, last move", seconds);
        // No white man stands on 22 any more (black may have taken 18 and landed there).
        Assert.DoesNotContain("22", shown.Substring(0, shown.IndexOf(":B")));
    }

    [Fact]
    public void AIAnswersArriveAndTheRatingChangesAgainstIt()
    {
        Server.Start();
        try
        {
            using (Client c = new Client(White))
            {
                c.Send(ToGame);
                c.WaitFor("white to move, last move");
                // No white move is blocked or a capture after any first move of black's.
                MoveAndAwaitTheAI(c, 30);

                c.Send("press PlayMenuManager.OnButtonPause", "press PlayMenuManager.OnButtonResign");
                c.WaitFor("game over PLAYER_RESIGNED outcome -1");
                Assert.Contains("label elo_value: 1184", c.WaitFor("label elo_value"));
                Assert.Contains("\"elo\":1184", c.Prefs);
            }
        }
        finally
        {
            Server.Stop();
        }
    }

    [Fact]
    public void WithTheServerGoneTheAIStillMoves()
    {
        Server.Start();
        bool up = true;
        try
        {
            using (Client c = new Client(White))
            {
                c.Send(ToGame);
                c.WaitFor("white to move, last move");
                Server.Stop();
                up = false;
                MoveAndAwaitTheAI(c, 40);
            }
        }
        finally
        {
            if (up) Server.Stop();
        }
    }
}
