/*
 * Plays scene 1 inside the test process through Drive. Each test starts a fresh player, loads the
 * game in a chosen mode, enters moves as taps on square numbers, and reads CheckersManager,
 * PlayMenuManager and what show prints. Play checks after every move that LastMoveText matches the
 * move tapped, so a refused tap fails at once. Clocks are tested by moving the stored turn start
 * back in ticks. Engine and online answers are fed straight into the manager's callbacks with move
 * numbers, to check that repeats and stale answers are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Scene 1 through the host: taps, the pause menu's and view buttons' handlers, frames of 50 ms.
/// The clocks read real time: a test moves the turn's start back instead of waiting.
/// </summary>
public class GameTests
{
    /// <summary>
    /// With the language chosen and the location request tried, scene 0 opens on the main menu and
    /// not on the first-start screen.
    /// </summary>
    const string Returning = "{\"lang_selected\":0,\"loc_request_tried\":1}";

    // English, from the start: black's 13x6 at the end leaves black without pieces (44 moves; 14 is
    // a double capture, 36 and 40 crown, 42 is a king's double capture).
    const string Game1 = "9-14 21-17 14x21 23-18 11-16 24-20 8-11 22-17 16-19 17-14 10x17 26-23 19x26 31x22x13 3-8 18-15 "
        + "11x18 25-22 18x25 29x22 21-25 30x21 7-11 27-23 5-9 23-18 11-15 18x11 8x15 28-24 15-19 24x15 1-5 15-11 4-8 11x4 "
        + "12-16 20x11 2-7 11x2 9-14 2x9x18 5-9 13x6";

    /// <summary>
    /// Looked up on each use, because Drive.Start destroys the objects of the previous test.
    /// </summary>
    static CheckersManager Game { get { return Drive.Find<CheckersManager>(); } }
    static PlayMenuManager Menu { get { return Drive.Find<PlayMenuManager>(); } }

    // Scene 1 in the given mode, loaded as the menu loads it.
    static void StartGame(SessionManager.GameMode mode, int rules = 1, int limit = 0, int movemax = 0, string prefs = Returning)
    {
        // Drive.Start reloads the session from prefs. Mode, rules and timer are therefore set
        // after it and before scene 1 loads.
        Drive.Start(prefs);
        SessionManager.SetGameMode(mode);
        SessionManager.opt_checkers_rules = rules;
        // limit is minutes per player and movemax minutes per move. For example, limit 5 gives
        // each clock 300 s.
        SessionManager.SetTimer(limit, movemax);
        Host.LoadLevel(1);
        Drive.Frames(0.2);
    }

    // A saved game (as SaveGame keeps it) resumed from the main menu's 2P button.
    static void LoadGame(string fen, int rules)
    {
        // With these keys present, pressing 2P resumes the saved game in scene 1 and skips the
        // game menu.
        Drive.Start("{\"lang_selected\":0,\"loc_request_tried\":1,\"savegame_mode\":\"TwoP\",\"savegame_fen\":\"" + fen
            + "\",\"savegame_side\":1,\"savegame_rules\":" + rules + "}");
        Drive.Run("press MenuManager.OnButton_2P", "wait 2");
        Assert.Equal(1, Application.loadedLevel);
    }

    static void Play(string moves, double wait = 1.0)
    {
        foreach (string move in moves.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // Each square of the path is tapped in turn, whether the separators are "-" or "x".
            // The given seconds of frames then run before the move is checked.
            foreach (string sq in move.Split('-', 'x')) Drive.Run("tap " + sq);
            Drive.Frames(wait);
            Assert.Equal(move, Game.LastMoveText());
        }
    }

    static List<PieceObject> Pieces()
    {
        // Only objects active in the hierarchy that carry a PieceObject count as pieces on the
        // board.
        return Runtime.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<PieceObject>()).Where(p => p != null).ToList();
    }

    static string Panel()
    {
        return Host.Marks(Menu.panel_gameOver, "info_Wins", "info_Looses", "info_Draw", "info2_Checkmated", "info2_RESIGNED",
            "info2_DISCONNECTED", "info2_TimeOver", "info2_DrawByAgreement", "info2_DrawBy50");
    }

    // Moves the start of the current turn back, as if that many seconds had passed.
    static void Age(float seconds)
    {
        // The turn start is a tick count in 100 ns units. Age(20), for example, takes 200,000,000
        // ticks off. The frames that follow let the clocks read the new elapsed time.
        Game.playerTimeManager.timeAbsolute_gameTurnTime -= TimeSpan.FromSeconds(seconds).Ticks;
        Drive.Frames(0.1);
    }

    [Fact]
    public void TwoPlayerGameFromTheMenuEndsWithBlackDefeated()
    {
        Drive.Start(Returning);
        Drive.Run("press MenuManager.OnButton_2P", "wait 1", "press MenuManager.OnButton_Next", "wait 1", "press MenuManager.OnButton_Next", "wait 2");
        Assert.Equal(1, Application.loadedLevel);
        Assert.Equal(12, Pieces().Count(p => p.side == 1 && p.type == "man"));
        Assert.Equal(12, Pieces().Count(p => p.side == -1 && p.type == "man"));
        Assert.Contains("black to move", Drive.Run("show"));

        // Black moves first; a white piece, a blocked black man and an empty square change nothing.
        string fen = Game.fen;
        Drive.Run("tap 22", "tap 1", "tap 17");
        Assert.Empty(Drive.Find<BoardVisual>().GetSelection());
        Assert.Equal(fen, Game.fen);

        Play("9-14 21-17");
        // The capture is compulsory: another man can't be chosen.
        Drive.Run("tap 10", "tap 15");
        Assert.Equal(-1, Game.active_side);
        Assert.Empty(Drive.Find<BoardVisual>().GetSelection());

        List<string> moves = Game1.Split(' ').ToList();
        // These are moves 3 to 13 of Game1 (14x21 through 19x26), stopping just before white's
        // double capture.
        Play(string.Join(" ", moves.GetRange(2, 11)));
        // A double capture is entered square by square.
        Drive.Run("tap 31", "tap 22");
        Assert.Equal(new[] { 31, 22 }, Drive.Find<BoardVisual>().GetSelection());
        Assert.Equal(1, Game.active_side);
        Drive.Run("tap 13", "wait 1");
        Assert.Equal("31x22x13", Game.LastMoveText());
        // Black's men on 26 and 17 were jumped, so both squares now read 0.
        Assert.Equal(0, Game.GetPosition().sq[26] + Game.GetPosition().sq[17]);

        // These are moves 15 to 36, ending with 11x4, which crowns white on 4. A value of 2 is a
        // white king.
        Play(string.Join(" ", moves.GetRange(14, 22)));
        Assert.Equal(2, Game.GetPosition().sq[4]);
        Assert.Contains(Pieces(), p => p.type == "king" && p.side == 1 && p.transform.position == new Vector3(3.5f, 0f, 3.5f));

        // The last eight moves leave black with no pieces. game_outcome 1 goes with B_DEFEATED.
        Play(string.Join(" ", moves.GetRange(36, 8)));
        Assert.True(Game.gameover);
        Assert.Equal(CheckersManager.GameCondition.B_DEFEATED, Game.game_condition);
        Assert.Equal(1, Game.game_outcome);
        Assert.Empty(Pieces().Where(p => p.side == -1));
        string shown = Drive.Run("wait 3", "show");
        // Index 0 is white and 1 is black, as with the clocks in TwoP. White is shown as winning
        // and black as beaten.
        Assert.Contains("game over panel: info_Wins[0] info_Looses[1] info2_Checkmated[1]", shown);
        Assert.Contains("info_playername_0: Player 1", shown);
    }

    [Fact]
    public void WithCheckMovesTheMoveWaitsForTheButton()
    {
        StartGame(SessionManager.GameMode.TwoP);
        // Turned on after the scene loads. After 11-15 is tapped, black stays to move until the
        // make-move button is pressed.
        SessionManager.pref_checkMoves = 1;
        Drive.Run("tap 11", "tap 15");
        Assert.Contains("make-move button", Drive.Run("show"));
        Assert.Equal(-1, Game.active_side);
        Drive.Run("press PlayMenuManager.OnButtonMakeMove", "wait 1");
        Assert.Equal("11-15", Game.LastMoveText());
        Assert.DoesNotContain("make-move button", Drive.Run("show"));
        SessionManager.pref_checkMoves = 0;
    }

    [Fact]
    public void RussianKingCapturesFromAfarAndManCrownedGoesOnAsKing()
    {
        LoadGame("W:WK29:B15,1", 2);
        Assert.Equal(2, Game.GetRules());
        // The flying king jumps 15 from four squares away and lands two beyond it.
        Drive.Run("tap 29", "tap 8", "wait 1");
        Assert.Equal("29x8", Game.LastMoveText());
        Assert.Equal(0, Game.GetPosition().sq[15]);
        Assert.Equal(2, Game.GetPosition().sq[8]);
        Assert.Contains(Pieces(), p => p.type == "king" && p.transform.position == new Vector3(2.5f, 0f, 2.5f));
        // Only black's man on 1 is left.
        Assert.Single(Pieces(), p => p.side == -1);
        // 8-22 is a long quiet king move. The game goes on while a black man remains.
        Play("1-5 8-22");
        Assert.DoesNotContain("game over", Drive.Run("show"));
    }

    [Fact]
    public void FortyMovesEachWithNoCaptureAndNoManMovedDraw()
    {
        // Two kings and one man each. Nineteen rounds of four moves give each side only 38 king
        // moves, short of 40, so the game goes on. 17-13 moves a man, which starts the count
        // again, and the next 20 rounds (40 moves each) end the game.
        LoadGame("W:WK29,21:BK4,12", 1);
        Play("21-17 12-16", 0.4);
        for (int i = 0; i < 19; i++) Play("29-25 4-8 25-29 8-4", 0.4);
        Assert.False(Game.gameover);
        Play("17-13", 0.4);
        for (int i = 0; i < 20; i++) Play("4-8 29-25 8-4 25-29", 0.4);
        Assert.Equal(CheckersManager.GameCondition.MOVES40, Game.game_condition);
        Assert.Contains("game over panel: info_Draw[0] info_Draw[1] info2_DrawBy50", Drive.Run("wait 3", "show"));
    }

    [Fact]
    public void ClocksRunOnTheirOwnTurnAndTimeOverEndsTheGame()
    {
        StartGame(SessionManager.GameMode.TwoP, 1, 5);
        // Black moves first: its clock (index 1 in TwoP) runs, white's stands.
        Age(20);
        Assert.InRange(Game.playerTimeManager.GetPlayerTime(1), 279f, 281f);
        Assert.Equal(300f, Game.playerTimeManager.GetPlayerTime(0));
        Assert.Matches("clock_compact_1: 04:(39|40)", Drive.Run("show"));

        // Now white is to move. Aging 30 s leaves white about 270 s, while black's clock stays at
        // about 280.
        Play("11-15");
        Age(30);
        Assert.InRange(Game.playerTimeManager.GetPlayerTime(0), 269f, 271f);
        Assert.InRange(Game.playerTimeManager.GetPlayerTime(1), 279f, 281f);

        // Another 300 s on white's turn runs white's clock past zero. game_outcome -1 is black's
        // win.
        Age(300);
        Assert.Equal(CheckersManager.GameCondition.W_TIMEOVER, Game.game_condition);
        Assert.Equal(-1, Game.game_outcome);
        Assert.Contains("game over panel: info_Wins[1] info_Looses[0] info2_TimeOver[0]", Drive.Run("wait 3", "show"));
    }

    [Fact]
    public void MoveMaxCountsDownAndEndsTheGameOfTheSideToMove()
    {
        // No limit per player, and one minute per move.
        StartGame(SessionManager.GameMode.TwoP, 1, 0, 1);
        Age(15);
        // After 15 s of the minute, only the label's prefix is matched, so its last digit may vary
        // with real time.
        Assert.Contains("move_clock_compact_1: -00:4", Drive.Run("show"));
        // Four moves bring the turn back to black. Then 61 s on black's turn passes the one-minute
        // limit, so black loses and the outcome is 1.
        Play("11-15 22-18 15x22 25x18");
        Age(61);
        Assert.Equal(CheckersManager.GameCondition.B_TIMEOVER, Game.game_condition);
        Assert.Equal(1, Game.game_outcome);
    }

    [Fact]
    public void PauseSettingsResumeResignAndDraw()
    {
        StartGame(SessionManager.GameMode.TwoP);
        // While the game is paused, taps don't move pieces: after tapping 11 and 15, black is
        // still to move.
        Assert.Contains("open: pause", Drive.Run("press PlayMenuManager.OnButtonPause", "show"));
        Assert.True(Game.game_paused);
        Drive.Run("tap 11", "tap 15");
        Assert.Equal(-1, Game.active_side);
        Assert.Contains("open: settings", Drive.Run("press PlayMenuManager.OnButtonSettings", "show"));
        Assert.Contains("open: pause", Drive.Run("press PlayMenuManager.OnButtonSettingsBack", "show"));
        Assert.DoesNotContain("open:", Drive.Run("press PlayMenuManager.OnButtonResume", "show"));
        Assert.False(Game.game_paused);

        // Black, to move, resigns.
        Drive.Run("press PlayMenuManager.OnButtonPause", "press PlayMenuManager.OnButtonResign");
        Assert.Equal(CheckersManager.GameCondition.OPPONENT_RESIGNED, Game.game_condition);
        Assert.Contains("game over panel: info_Wins[0] info_Looses[1] info2_RESIGNED[1]", Drive.Run("wait 3", "show"));

        // Restart begins a new game in the same scene, so Draw is tried on a fresh board. Outcome
        // 0 is a draw.
        Drive.Run("press PlayMenuManager.OnButtonRestart", "wait 0.5");
        Assert.False(Game.gameover);
        Drive.Run("press PlayMenuManager.OnButtonPause", "press PlayMenuManager.OnButtonDraw");
        Assert.Equal(0, Game.game_outcome);
        Assert.Contains("game over panel: info_Draw[0] info_Draw[1] info2_DrawByAgreement", Drive.Run("wait 3", "show"));

        // Exit returns to the menu scene, level 0.
        Drive.Run("press PlayMenuManager.OnButtonExit", "wait 0.5");
        Assert.Equal(0, Application.loadedLevel);
    }

    [Fact]
    public void SaveAndExitThenTheMenuResumesTheGameOnce()
    {
        // The game is saved after two moves with 20 s taken off black's turn. Black's clock should
        // therefore come back at about 280 s of its 300.
        StartGame(SessionManager.GameMode.TwoP, 1, 5);
        Play("11-15 22-18");
        Age(20);
        string fen = Game.fen;
        Drive.Run("press PlayMenuManager.OnButtonPause", "press PlayMenuManager.OnButtonSaveAndExit", "wait 0.5");
        Assert.Equal(0, Application.loadedLevel);
        // Back in the main menu, the 2P saved-game icon now shows.
        Assert.Contains("loadGameIcon_2p", Drive.Run("wait 1", "show"));

        Drive.Run("press MenuManager.OnButton_2P", "wait 2");
        Assert.Equal(1, Application.loadedLevel);
        Assert.Equal(fen, Game.fen);
        Assert.Equal(SessionManager.GameMode.TwoP, SessionManager.GetGameMode());
        Assert.InRange(Game.playerTimeManager.GetPlayerTime(1), 279f, 281f);
        // Resuming clears savegame_mode, so the saved game can't be resumed a second time.
        Assert.Equal(string.Empty, PlayerPrefs.GetString("savegame_mode"));
        // No piece was taken in the two moves, so all 24 are back on the board.
        Assert.Equal(24, Pieces().Count);
    }

    [Fact]
    public void ViewButtonsSwitchModeOrientationLockAndView()
    {
        StartGame(SessionManager.GameMode.TwoP);
        Drive.Run("wait 2");
        // The default view is 2D, landscape and locked, seen from white, and each piece shows one
        // of its icons.
        Assert.Contains("view 2D landscape locked from white, button shows 3D", Drive.Run("show"));
        Assert.True(Pieces()[0].icon_W.gameObject.activeSelf || Pieces()[0].icon_B.gameObject.activeSelf);

        Drive.Run("press PlayMenuManager.OnButtonViewSwitch");
        Assert.Contains("view 3D landscape locked from white, button shows 2D", Drive.Run("show"));
        Assert.True(Menu.ui_3D_only[0].activeSelf);
        Assert.False(Menu.ui_2D_only[0].activeSelf);
        // In 3D every piece shows its mesh and hides its white icon.
        Assert.All(Pieces(), p => Assert.True(p.mesh.gameObject.activeSelf && !p.icon_W.gameObject.activeSelf));
        Assert.False(Menu.viewGroupButton.group.activeSelf);

        Drive.Run("press PlayMenuManager.OnButtonSwitchOrient");
        Assert.Contains("view 3D portrait", Drive.Run("show"));
        Assert.True(Menu.icon_lanscape.activeSelf);
        // In portrait the second make-move button's parent is shown and the first one's is hidden.
        Assert.True(Menu.button_MakeMove[1].transform.parent.gameObject.activeSelf);
        Assert.False(Menu.button_MakeMove[0].transform.parent.gameObject.activeSelf);

        Drive.Run("press PlayMenuManager.OnButtonViewLock");
        Assert.True(Menu.sprite_lockView_Unlocked.activeSelf);
        Assert.Contains("unlocked", Drive.Run("show"));
        // With the view unlocked, the camera moves while the game is paused. ViewReset puts it
        // back where it was.
        Vector3 home = Camera.main.transform.position;
        Drive.Run("press PlayMenuManager.OnButtonPause", "wait 1");
        Assert.NotEqual(home, Camera.main.transform.position);
        Drive.Run("press PlayMenuManager.OnButtonResume", "press PlayMenuManager.OnButtonViewReset");
        Assert.Equal(home, Camera.main.transform.position);

        Drive.Run("press PlayMenuManager.OnButtonSwitchOrient", "press PlayMenuManager.OnButtonViewSwitch");
        // Switching orientation and view back again leaves the two kept camera settings summing to
        // 0.
        Assert.Equal(0, SessionManager.pref_cam_3dMode + SessionManager.pref_cam_portraitMode);
    }

    [Fact]
    public void UndoRedoAndReplayAfterTheGame()
    {
        StartGame(SessionManager.GameMode.TwoP);
        string start = Game.fen;
        Play("11-15 22-18 15x22");
        string end = Game.fen;
        // Two undos take back 15x22 and 22-18, leaving two moves to redo. The man taken in 15x22
        // is back, so there are 24 pieces.
        Drive.Run("press PlayMenuManager.OnButtonMoveUndo", "press PlayMenuManager.OnButtonMoveUndo");
        Assert.Equal("11-15", Game.LastMoveText());
        Assert.Equal(2, Game.moverec_redo_available);
        Assert.Equal(24, Pieces().Count);
        Drive.Run("press PlayMenuManager.OnButtonMoveRedo", "press PlayMenuManager.OnButtonMoveRedo");
        Assert.Equal(end, Game.fen);
        Assert.Equal(0, Game.moverec_redo_available);

        // A new move drops what could be redone.
        Drive.Run("press PlayMenuManager.OnButtonMoveUndo", "press PlayMenuManager.OnButtonMoveUndo");
        // After two more undos, white's new move 24-20 empties the redo list.
        Play("24-20");
        end = Game.fen;
        Assert.Equal(0, Game.moverec_redo_available);

        Drive.Run("press PlayMenuManager.OnButtonPause", "press PlayMenuManager.OnButtonResign", "wait 3");
        // Replay resets to the start position, then plays the recorded moves over a few seconds.
        // It stops on the position reached after 24-20.
        Drive.Run("press PlayMenuManager.OnPGN_Replay");
        Assert.Equal(start, Game.fen);
        Assert.Contains("pgn player playing", Drive.Run("show"));
        Drive.Run("wait 1.5");
        Assert.NotEqual(start, Game.fen);
        Drive.Run("wait 3");
        Assert.Contains("pgn player stopped", Drive.Run("show"));
        Assert.Equal(end, Game.fen);
        Assert.Equal(24, Pieces().Count);
    }

    [Fact]
    public void OnePlayerAIMovesOncePerMoveNumberAndLocallyOnFailure()
    {
        Drive.Start(Returning);
        SessionManager.SetSide(SessionManager.WHITE);
        SessionManager.SetGameMode(SessionManager.GameMode.OneP);
        SessionManager.opt_checkers_rules = 1;
        Host.LoadLevel(1);
        Drive.Frames(0.2);
        // The AI plays black, which moves first: its move is asked for at once.
        Assert.Equal(-1, Game.active_side);
        // The answer for move 1 isn't the one the game asked for, so it is ignored. The first
        // answer for move 0 is played, and the second is ignored.
        Game.OnEngineOnlineAnswer(1, "9-13");
        Assert.Equal(string.Empty, Game.LastMoveText());
        Game.OnEngineOnlineAnswer(0, "9-13");
        Game.OnEngineOnlineAnswer(0, "10-14");
        Assert.Equal("9-13", Game.LastMoveText());
        Drive.Frames(1);

        // No answer in time (a server's answer would come in later frames).
        Drive.Run("tap 22", "tap 18");
        Assert.Equal("22-18", Game.LastMoveText());
        // After the failures the server-engine flag is off and white is to move again, so black's
        // reply was made without the server.
        Game.OnEngineRequestFail();
        Game.OnEngineRequestFail();
        Assert.False(SessionManager.engine_serverSide_ok);
        Assert.Equal(1, Game.active_side);
        string fen = Game.fen;
        // A late answer for move 2 leaves the position unchanged.
        Game.OnEngineOnlineAnswer(2, "10-14");
        Assert.Equal(fen, Game.fen);
    }

    [Fact]
    public void OnlineMovesArriveOnceAndADisconnectionEndsTheGame()
    {
        Drive.Start(Returning);
        SessionManager.SetSide(SessionManager.BLACK);
        SessionManager.SetGameMode(SessionManager.GameMode.Online);
        SessionManager.opt_checkers_rules = 1;
        NetConnector.instance.PrepareTimers();
        Host.LoadLevel(1);
        Drive.Frames(0.2);
        // The player is black. 11-15 is sent but the connector hasn't confirmed it yet.
        Play("11-15");
        Assert.False(NetConnector.instance.IsMoveConfirmed());
        // The opponent's 22-18 for move 2 is played once. The repeat and the answer numbered 3 are
        // dropped, leaving black to move.
        Game.OnOnlineAnswer("22-18", 2);
        Game.OnOnlineAnswer("22-18", 2);
        Game.OnOnlineAnswer("23-19", 3);
        Assert.Equal("22-18", Game.LastMoveText());
        Assert.Equal(-1, Game.active_side);

        Game.OnOnlineError(false);
        Assert.Equal(CheckersManager.GameCondition.OPPONENT_DISCONNECTED, Game.game_condition);
        Assert.Equal(1, Game.game_outcome);
        Assert.Contains("info_Wins[0] info_Looses[1] info2_DISCONNECTED[0]", Drive.Run("wait 3", "show"));
    }
}
