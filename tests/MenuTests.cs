/*
 * Drives scene 0's menus in-process through Drive. Each test starts a player with chosen kept
 * values, presses menu handlers, sets controls by name, and then checks the printed screen, the
 * PlayerPrefs keys and SessionManager's values. The cases cover the first-start language choice,
 * the rate panel, moving between menus, game and time-control options, settings, the profile, the
 * refused purchase and the loading screen shown before scene 1.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
    // A player who has chosen English before.
    const string Returning = "{\"lang_selected\":0,\"loc_request_tried\":1}";

    [Fact]
    public void FirstStartAsksTheLanguageThenOpensTheMainMenu()
    {
        // With no prefs, the first start shows the initial settings screen. Both language labels
        // are listed after 7 s of frames.
        Drive.Start();
        Assert.Contains("screen InitialSettingsMenue", Drive.Run("show"));
        string shown = Drive.Run("wait 7", "show");
        Assert.Contains("lang_lable: English", shown);
        Assert.Contains("lang_lable: Русский", shown);

        // Button 1 picks Russian, so the main menu's labels come up in Russian.
        shown = Drive.Run("press MenuInitialSettings.OnButtonLang button 1", "wait 1", "show");
        Assert.Contains("screen MainMenu", shown);
        Assert.Contains("<one_player>: 1 игрок", shown);

        // The next start goes straight to the main menu.
        SessionManager.Load();
        Host.LoadLevel(0);
        Assert.Contains("screen MainMenu", Drive.Run("wait 0.5", "show"));

        // The labels of that later scene follow a later change of language too.
        Assert.Contains("<one_player>: 1 Player", Drive.Run("press MenuManager.OnButton_Settings", "wait 0.5",
            "set MenuSettings.opt_Lang English", "wait 0.1", "press MenuManager.OnButton_Back", "wait 0.5", "show"));
    }

    [Theory]
    [InlineData("OnButtonRateGame_Rate", 1)]
    [InlineData("OnButtonRateGame_Skip", -1)]
    [InlineData("OnButtonRateGame_Later", 2)]
    public void RatePanelClosesIntoTheMainMenuAndIsKept(string button, int kept)
    {
        // game_total_starts 5 makes the rate panel appear on this start, covering the main menu.
        Drive.Start("{\"lang_selected\":0,\"loc_request_tried\":1,\"game_total_starts\":5}");
        string shown = Drive.Run("show");
        Assert.Contains("rate panel", shown);
        Assert.DoesNotContain("screen MainMenu", shown);

        shown = Drive.Run("press MenuManager." + button, "wait 0.5", "show");
        Assert.Contains("screen MainMenu", shown);
        Assert.DoesNotContain("rate panel", shown);
        // rate_state keeps the choice: 1 rated, -1 skipped, 2 later. Only Rate opens the store
        // page, which Drive's Application.opened hook prints as "opened ...".
        Assert.Equal(kept, PlayerPrefs.GetInt("rate_state"));
        Assert.Equal(button == "OnButtonRateGame_Rate", shown.Contains("opened market://details?id="));
        Assert.False(SessionManager.GetRateNotificationState());
    }

    [Fact]
    public void MainMenuShowsVersionAndSavedGameAndLeadsOn()
    {
        // savegame_mode TwoP alone makes the 2P load icon show, but not the 1P one.
        Drive.Start("{\"lang_selected\":0,\"loc_request_tried\":1,\"savegame_mode\":\"TwoP\"}");
        string shown = Drive.Run("show");
        Assert.Contains("lbl_gameversion: v1.0", shown);
        Assert.Contains("loadGameIcon_2p", shown);
        Assert.DoesNotContain("loadGameIcon_1p", shown);

        Assert.Contains("screen GameMenu", Drive.Run("press MenuManager.OnButton_1P", "wait 0.5", "show"));
        Assert.Contains("screen MainMenu", Drive.Run("press MenuManager.OnButton_Back", "wait 0.5", "show"));
        Assert.Contains("screen SettingsMenue", Drive.Run("press MenuManager.OnButton_Settings", "wait 0.5", "show"));
        // Exit only sets Runtime.quitRequested, which the test reads and then clears.
        Drive.Run("press MenuManager.OnButton_Back", "wait 0.5", "press MenuManager.OnButton_Exit", "wait 0.5");
        Assert.True(Runtime.quitRequested);
        Runtime.quitRequested = false;
    }

    [Fact]
    public void GameMenuShowsKeptOptionsAndLocksTheSide()
    {
        // The kept values select the matching toggles. In 1P the side toggle 0 can still be
        // clicked.
        Drive.Start("{\"lang_selected\":0,\"loc_request_tried\":1,\"opt_side\":1,\"style\":2,\"board\":1,\"pieces\":1}");
        Drive.Run("press MenuManager.OnButton_1P", "wait 0.5");
        MenuGame game = Drive.Find<MenuGame>();
        Assert.True(game.opt_color[1].value && game.opt_style[2].value && game.opt_style_board[1].value && game.opt_style_pieces[1].value);
        Assert.True(game.opt_color[0].GetComponent<Collider>().enabled);

        // Pressing Back writes the choices: colour toggle 2 as opt_side -1, and style toggle 0 as
        // style 0.
        Drive.Run("set MenuGame.opt_color[2] true", "set MenuGame.opt_style[0] true", "press MenuManager.OnButton_Back", "wait 0.5");
        Assert.Equal(-1, PlayerPrefs.GetInt("opt_side"));
        Assert.Equal(0, PlayerPrefs.GetInt("style"));

        // In 2P the colour is set to toggle 2 and toggle 0 can't be clicked. In Online, toggle 0
        // is set and toggle 1 is locked.
        Drive.Run("press MenuManager.OnButton_2P", "wait 0.5");
        Assert.True(game.opt_color[2].value);
        Assert.False(game.opt_color[0].GetComponent<Collider>().enabled);
        Drive.Run("press MenuManager.OnButton_Back", "wait 0.5", "press MenuManager.OnButton_Online", "wait 0.5");
        Assert.True(game.opt_color[0].value);
        Assert.False(game.opt_color[1].GetComponent<Collider>().enabled);
    }

    [Fact]
    public void TimeControlKeepsItsValuesAndLeadsToTheGameOrTheProfile()
    {
        Drive.Start(Returning);
        Drive.Run("press MenuManager.OnButton_Online", "wait 0.5", "press MenuManager.OnButton_Next", "wait 0.5");
        // Slider positions 0.43 and 0.2 read as 3 min/move and 20 min/player. Rules toggle 1 is
        // stored as rules 2.
        string shown = Drive.Run("set MenuTimeControl.time_slider[0] 0.43", "set MenuTimeControl.time_slider[1] 0.2",
            "set MenuTimeControl.tgl_rules[1] true", "wait 0.2", "show");
        Assert.Contains("lbl_time_vaue_0: 3 min/move", shown);
        Assert.Contains("lbl_time_vaue_1: 20 min/player", shown);
        // Back and Next again: the values are kept.
        Assert.Contains("lbl_time_vaue_1: 20 min/player", Drive.Run("press MenuManager.OnButton_Back", "wait 0.5",
            "press MenuManager.OnButton_Next", "wait 0.5", "show"));

        // Online needs the profile first; Back there keeps nothing of it.
        Assert.Contains("screen TimeControlMenue", Drive.Run("press MenuManager.OnButton_Next", "wait 0.5",
            "set MenuUserInfo.input_name Zed", "press MenuManager.OnButton_Back", "wait 0.5", "show"));
        // Back from the profile screen leaves no player_name and userInfo_done at 0, so the next
        // Next opens the profile again.
        Assert.False(PlayerPrefs.HasKey("player_name"));
        Assert.Equal(0, SessionManager.userInfo_done);
        Assert.Contains("screen ProfileMenue", Drive.Run("press MenuManager.OnButton_Next", "wait 0.5", "show"));
        // Next from the time control has already stored the values in the session and prefs before
        // the profile screen opens.
        Assert.Equal(20, SessionManager.opt_time_limit);
        Assert.Equal(3, SessionManager.GetTimeMoveMax());
        Assert.Equal(2, PlayerPrefs.GetInt("opt_checkers_rules"));
        Assert.Contains("screen OnlineMenu", Drive.Run("press MenuManager.OnButton_Next", "wait 0.5", "show"));

        // With the profile done, Next keeps the values and reopening shows them.
        Drive.Run("press MenuManager.OnButton_Back", "wait 0.5", "set MenuTimeControl.time_slider[1] 0.2",
            "press MenuManager.OnButton_Next", "wait 0.5", "press MenuManager.OnButton_Back", "wait 0.5");
        // With the profile done, Next writes opt_time_limit 20, and the reopened slider maps back
        // to 20.
        Assert.Equal(20, PlayerPrefs.GetInt("opt_time_limit"));
        MenuTimeControl time = Drive.Find<MenuTimeControl>();
        Assert.Equal(20, time.GetTimeLimitOption(time.time_slider[1].value));
        Assert.True(time.tgl_rules[1].value);
    }

    [Fact]
    public void SettingsAreKeptAndResetClearsThem()
    {
        Drive.Start(Returning);
        Drive.Run("press MenuManager.OnButton_Settings", "wait 0.5", "set MenuSettings.opt_CheckMoves true",
            "set MenuSettings.opt_piecesSpeed 0.8", "set MenuSettings.opt_soundVolume 0.3", "wait 0.1");
        MenuSettings settings = Drive.Find<MenuSettings>();
        // With check-moves on, the double-click option is dimmed to alpha 0.5 and its collider is
        // turned off.
        Assert.Equal(0.5f, settings.spr_DoubleCklick.alpha);
        Assert.False(settings.opt_DoubleCklick.GetComponent<Collider>().enabled);

        // RUSSIAN sets language 1, so the main title reads in Russian after Back.
        Assert.Contains("<title_main>: Шашки", Drive.Run("set MenuSettings.opt_Lang RUSSIAN", "wait 0.1", "press MenuSettings.OnButton_LederBoard",
            "press MenuManager.OnButton_Back", "wait 0.5", "show"));
        Assert.Equal(1, PlayerPrefs.GetInt("pref_checkMoves"));
        // Floats are compared to three decimal places.
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("pref_pieces_speed"), 3);
        Assert.Equal(1, SessionManager.GetLangSelected());

        Drive.Run("press MenuManager.OnButton_Settings", "wait 0.5");
        Assert.True(settings.opt_CheckMoves.value);
        Assert.Equal(0.3f, settings.opt_soundVolume.value, 3);
        // ResetSettings removes pref_checkMoves from the prefs instead of writing a value, so
        // HasKey becomes false.
        settings.ResetSettings();
        Assert.False(PlayerPrefs.HasKey("pref_checkMoves"));
    }

    [Fact]
    public void ProfileNameIsKeptAndShownInSettings()
    {
        Drive.Start(Returning);
        Assert.Contains("screen ProfileMenue", Drive.Run("press MenuManager.OnButton_Settings", "wait 0.5",
            "press MenuManager.OnButtonProfileEdit", "wait 0.5", "show"));
        // The name is typed with spaces on both sides and is stored and shown without them.
        string shown = Drive.Run("set MenuUserInfo.input_name  Alice ", "press MenuManager.OnButton_Next", "wait 0.5", "show");
        Assert.Contains("screen SettingsMenue", shown);
        Assert.Contains("lbl_playerName: Alice", shown);
        Assert.Equal("Alice", PlayerPrefs.GetString("player_name"));
        Assert.Equal(1, PlayerPrefs.GetInt("userInfo_done"));
    }

    [Fact]
    public void BuyingTheFullVersionIsRefused()
    {
        Drive.Start(Returning);
        // The buy panel opens, buying reports that billing is unavailable, and OK closes the
        // panel. GetPuser stays 0.
        Assert.Contains("buy panel", Drive.Run("press OpenIAB_Master.OnButtonBuyFullVersion", "show"));
        Assert.Contains("Billing unavailable", Drive.Run("press OpenIAB_Master.OnButtonBuy", "wait 0.2", "show"));
        Assert.DoesNotContain("buy panel", Drive.Run("press OpenIAB_Master.OnButtonOK", "show"));
        Assert.Equal(0, SessionManager.GetPuser());
    }

    [Fact]
    public void LevelLoadShowsTheLoadingScreenAndLoadsTheGame()
    {
        Drive.Start(Returning);
        Drive.Run("press MenuManager.OnButton_2P", "wait 0.5", "press MenuManager.OnButton_Next", "wait 0.5", "press MenuManager.OnButton_Next");
        MenuManager menu = Drive.Find<MenuManager>();
        bool loading = false;
        // Frames run one at a time, so the loading screen can be seen while level 0 is still
        // loaded. Forty frames of 50 ms allow up to 2 s.
        for (int i = 0; i < 40 && Application.loadedLevel == 0; i++)
        {
            Host.Frame(0.05f);
            loading |= Application.loadedLevel == 0 && menu.load_level_screen.activeSelf;
        }
        Assert.True(loading);
        Assert.False(SessionManager.AdShowFullscreen(1));
        Assert.Equal(1, Application.loadedLevel);
    }
}
