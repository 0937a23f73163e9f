using Xunit;

/// <summary>
/// Steps that the online tests share.
/// </summary>
public static class Clients
{
    public static readonly string[] ToLobby = { "press MenuManager.OnButton_Online", "wait 0.5", "press MenuManager.OnButton_Next", "wait 0.5", "press MenuManager.OnButton_Next" };

    /// <summary>
    /// Both in the lobby, a asks b to play and b accepts: both in the online game.
    /// </summary>
    public static void Paired(Client a, Client b)
    {
        a.Send(ToLobby);
        b.Send(ToLobby);
        a.WaitFor("entry 1:");
        b.WaitFor("entry 1:");
        a.Send("press MenuOnline.RequetPlay_Tx entry 1");
        b.WaitFor("popup RequsetPlay_Rx");
        b.Send("press MenuOnline.RequetPlay_Rx_accept");
        a.WaitFor("to move");
        b.WaitFor("to move");
    }

    /// <summary>
    /// The seconds that a clock label (0 this player's, 1 the opponent's) shows.
    /// </summary>
    public static int Clock(string shown, int index)
    {
        string key = "label clock_compact_" + index + ": ";
        string t = shown.Substring(shown.IndexOf(key) + key.Length, 5);
        return int.Parse(t.Substring(0, 2)) * 60 + int.Parse(t.Substring(3, 2));
    }
}
