/*
 * Drives the automatch menu with scripted presses and slider settings. It checks three things:
 * setting one end of a time or rating range drags the other end along so the range stays ordered,
 * the labels show the result, and the chosen limits are still there after leaving and reopening
 * the menu.
 */
using UnityEngine;
using Xunit;

public class AutomatchMenuTests
{
    [Fact]
    public void RangesPushEachOtherAndAreKept()
    {
        Drive.Start("{\"lang_selected\":0,\"loc_request_tried\":1,\"userInfo_done\":1}");
        Drive.Run("press MenuManager.OnButton_Online", "wait 0.5", "press MenuManager.OnButton_Next", "wait 0.5",
            "press MenuManager.OnButton_Next", "wait 0.5", "press MenuManager.OnButtonAutomatch", "wait 0.5");
        MenuAutomatch auto = Drive.Find<MenuAutomatch>();

        // Raising the lower time bound to 0.572 must pull the upper bound up to the same value,
        // which shows as 5 min/move.
        string shown = Drive.Run("set MenuAutomatch.time_slider_min[0] 0.572", "set MenuAutomatch.elo_slider_max 1", "show");
        Assert.Contains("screen Automatch1", shown);
        Assert.Equal(auto.time_slider_min[0].value, auto.time_slider_max[0].value);
        Assert.Contains("<min_move_short>: 5 min/move", shown);
        Assert.Equal(5, auto.tMovemax_max);

        // Lowering the upper bound to 0.43 pushes the lower bound down with it (checked to three
        // places).
        shown = Drive.Run("set MenuAutomatch.time_slider_max[0] 0.43", "set MenuAutomatch.time_slider_max[1] 0.5", "set MenuAutomatch.elo_slider_min 0", "show");
        Assert.Equal(0.43f, auto.time_slider_min[0].value, 3);
        Assert.Contains("<min_move_short>: 3 min/move", shown);
        Assert.Contains("<min_player_short>: <50 min/player", shown);
        Assert.Contains("label lbl_elo: any", shown);

        // Leaving and reopening the menu must keep the ranges, and the move limit must also be
        // stored in PlayerPrefs.
        Drive.Run("press MenuManager.OnButton_Back", "wait 0.5", "press MenuManager.OnButtonAutomatch", "wait 0.5");
        Assert.Equal(3, PlayerPrefs.GetInt("opt_automatch_tMovemax_max"));
        Assert.Equal(50, auto.timeControl.GetTimeLimitOption(auto.time_slider_max[1].value));
        Assert.Equal(0.43f, auto.time_slider_min[0].value, 2);
    }
}
