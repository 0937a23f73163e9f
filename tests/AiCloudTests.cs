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
                c.Send("tap 22", "wait 0.3", "tap 18");
                c.WaitFor("black to move, last move 22-18");
                c.WaitFor("white to move, last move");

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
                c.Send("tap 22", "wait 0.3", "tap 18");
                c.WaitFor("black to move, last move 22-18");
                c.WaitFor("white to move, last move", 40);
            }
        }
        finally
        {
            if (up) Server.Stop();
        }
    }
}
