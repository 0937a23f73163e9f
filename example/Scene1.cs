/*
 * Builds the game scene in code: the managers on "_System", the camera, inactive prefab pieces,
 * the board corner markers and the in-game menu with its player panels, chat, pause, settings and
 * PGN player. Components that others refer to are registered in Inspector.shared first, the fields
 * that need an exact layout are set by hand, and only then does Inspector.Fill create the
 * remaining empty references, in a fixed order. Objects that the game's code opens later are
 * switched off at the end. Show prints the board and the state of the game and its UI as text
 * lines.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Scene 1, the game, as the engine loads it: "_System" with the game's managers, the camera, the
/// in-game UI (PlayMenuManager, its panels and the game-over panel) and the piece prefabs.
/// </summary>
public static class Scene1
{
    public static void Build()
    {
        GameObject system = new GameObject("_System");
        // BoardVisual, CheckersManager and PlayerTimeManager are shared, so a field of their type
        // filled later points at these instances instead of new ones.
        BoardVisual board = Inspector.Share(system.AddComponent<BoardVisual>());
        CheckersManager checkers = Inspector.Share(system.AddComponent<CheckersManager>());
        TouchManager touch = system.AddComponent<TouchManager>();
        PlayerTimeManager time = Inspector.Share(system.AddComponent<PlayerTimeManager>());
        GameInit init = system.AddComponent<GameInit>();
        system.AddComponent<PlayManager>();

        GameObject camera = new GameObject("Camera");
        // The tag marks this as the main camera.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // The orbit is shared so that the menu's dragMauseOrbit, read in Show, can be filled with
        // this instance.
        DragMouseOrbit orbit = Inspector.Share(camera.AddComponent<DragMouseOrbit>());

        // Prefabs sit in an inactive object so that they don't run; copies are placed on the board.
        Transform prefabs = Inspector.Object("prefabs", null).transform;
        // The parent is inactive, so every prefab under it counts as inactive in the hierarchy.
        prefabs.gameObject.SetActive(false);
        // Each prefab array holds a single piece.
        init.piece_Man = new[] { Inspector.Add<PieceObject>("pfb_piece_man", prefabs).gameObject };
        init.piece_King = new[] { Inspector.Add<PieceObject>("pfb_piece_king", prefabs).gameObject };
        board.pfb_fx_smokePuffs = Inspector.Object("pfb_fx_smokePuffs", prefabs);
        init.board_marker_a1 = Inspector.Object("board_marker_a1", system.transform).transform;
        // The a1 and a8 markers share x = -3.5 and sit at z = -3.5 and z = 3.5, 7 units apart
        // along one edge of the board.
        init.board_marker_a1.position = new Vector3(-3.5f, 0f, -3.5f);
        init.board_marker_a8 = Inspector.Object("board_marker_a8", system.transform).transform;
        init.board_marker_a8.position = new Vector3(-3.5f, 0f, 3.5f);

        // Shared before anything is filled, so every reference to PlayMenuManager points here.
        PlayMenuManager menu = Inspector.Share(new GameObject("PlayMenuManager").AddComponent<PlayMenuManager>());
        menu.gameObject.AddComponent<AudioSource>();
        menu.atlas_flags = Inspector.Add<UIAtlas>("atlas_flags", menu.transform);
        menu.atlas_flags.spriteNames.AddRange(new[] { "de", "fr", "it", "ru", "uk", "us" });

        // The player panels (full and compact) hold each side's flag, name and clocks.
        menu.panel_game = Inspector.Add<UIPanel>("panel_game", menu.transform);
        Transform game = menu.panel_game.transform;
        // Runs four times: sides 0 and 1, each as a full panel and as a compact one.
        for (int i = 0; i < 2; i++)
        {
            PlayerPanel(menu, i, false, game);
            PlayerPanel(menu, i, true, game);
        }
        // One button per orientation, both hidden until the game's code shows one; Show reports
        // the button if either is active.
        menu.button_MakeMove = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            // Each orientation has its own make-move button parent.
            Transform holder = Inspector.Object("button_MakeMove_" + i + "_holder", game).transform;
            menu.button_MakeMove[i] = Inspector.Object("button_MakeMove_" + i, holder);
            menu.button_MakeMove[i].AddComponent<BoxCollider>();
            menu.button_MakeMove[i].SetActive(false);
        }

        // The chat box (opened by its button) holds the chat's lines and the text input.
        menu.button_chat = Inspector.Object("button_chat", game);
        // A one-slot array; Show reads slot 0 only.
        menu.chatbox_newMessageIcon = new[] { Inspector.Object("chatbox_newMessageIcon", menu.button_chat.transform) };
        menu.chatBox = Inspector.Object("chatBox", menu.transform);
        menu.chatbox_textList = Inspector.Add<UITextList>("chatbox_textList", menu.chatBox.transform);
        menu.chatbox_input = Inspector.Add<UIInput>("chatbox_input", menu.chatBox.transform);

        menu.gamePause = Inspector.Object("gamePause", menu.transform);
        menu.gamePause_set_online = Inspector.Object("gamePause_set_online", menu.gamePause.transform);
        menu.gamePause_set_offline = Inspector.Object("gamePause_set_offline", menu.gamePause.transform);
        menu.pauseMenu_OfflineGroup = Inspector.Object("pauseMenu_OfflineGroup", menu.gamePause.transform);
        menu.pauseMenu_OnlineGroup = Inspector.Object("pauseMenu_OnlineGroup", menu.gamePause.transform);
        menu.button_offerDraw = Inspector.Object("button_offerDraw", menu.pauseMenu_OnlineGroup.transform);
        menu.button_offerDraw.AddComponent<BoxCollider>();

        // The in-game settings: the settings screen's script, not the main menu's (main false).
        menu.panelSettings = Inspector.Add<UIPanel>("panelSettings", menu.transform);
        // The in-game settings screen is its own MenuSettings with main set to false, placed
        // inside panelSettings.
        MenuSettings settings = Inspector.Object("MenuSettings", menu.panelSettings.transform).AddComponent<MenuSettings>();
        settings.main = false;
        // Shared before Fill(menu), so the menu's fields of this type point at this instance; it
        // is then filled on its own.
        menu.menuSettings = Inspector.Share(settings);
        Inspector.Fill(settings);

        menu.pgn_Player = Inspector.Add<UIPanel>("pgn_Player", menu.transform);
        // One play icon and one pause icon; Show treats an active pause icon as "playing".
        menu.pgnPlayer_icon_play = new[] { Inspector.Add<UISprite>("pgnPlayer_icon_play", menu.pgn_Player.transform) };
        menu.pgnPlayer_icon_pause = new[] { Inspector.Add<UISprite>("pgnPlayer_icon_pause", menu.pgn_Player.transform) };

        // Runs after all manual wiring, so it only fills what is still empty; this is where
        // objects such as panel_gameOver and the draw and rematch requests come from, which the
        // hiding list below needs.
        Inspector.Fill(menu);
        Inspector.Fill(checkers);
        Inspector.Fill(board);
        Inspector.Fill(touch);
        Inspector.Fill(time);
        Inspector.Fill(orbit);
        Inspector.Fill(init);

        // Shown only when their code asks.
        foreach (GameObject g in new[] { menu.gamePause, menu.panelSettings.gameObject, menu.pgn_Player.gameObject, menu.panel_gameOver.gameObject,
            menu.gamePause_DrawRequest_in.gameObject, menu.gamePause_DrawRequest_out.gameObject, menu.gamePause_DrawRequest_reject.gameObject,
            menu.gamePause_RematchRequest_in.gameObject, menu.gamePause_RematchRequest_out.gameObject, menu.gamePause_RematchRequest_reject.gameObject,
            menu.panel_Promotion.gameObject, menu.panel_screen_ads.gameObject })
            g.SetActive(false);
    }

    static void PlayerPanel(PlayMenuManager menu, int i, bool compact, Transform parent)
    {
        // The suffix keeps names unique: side 1 compact gives "_compact_1", side 1 full gives
        // "_1".
        string sfx = (compact ? "_compact_" : "_") + i;
        GameObject element = Inspector.Object("element_PlayerStats" + sfx, parent);
        GameObject root = Inspector.Object("playerstats_root" + sfx, element.transform);
        GameObject timer = Inspector.Object("set_timer" + sfx, root.transform);
        GameObject offline = Inspector.Object("offlineIndicator_root" + sfx, element.transform);
        GameObject movemax = Inspector.Object("element_MoveMax" + sfx, element.transform);
        // Each call puts one object into slot i of the named array, so the full and compact fields
        // end up holding both sides' objects.
        Set(menu, compact ? "element_PlayerStats_compact" : "element_PlayerStats", i, element);
        Set(menu, compact ? "playerstats_root_compact" : "playerstats_root", i, root);
        Set(menu, compact ? "set_timer_compact" : "set_timer", i, timer);
        Set(menu, compact ? "offlineIndicator_root_compact" : "offlineIndicator_root", i, offline);
        Set(menu, compact ? "element_MoveMax_compact" : "element_MoveMax", i, movemax);
        Set(menu, compact ? "flag_compact" : "flag", i, Inspector.Add<UISprite>("flag" + sfx, root.transform));
        Set(menu, compact ? "info_playername_compact" : "info_playername", i, Inspector.Add<UILabel>("name" + sfx, root.transform));
        Set(menu, compact ? "info_timer_compact" : "info_timer", i, Inspector.Add<UILabel>("clock" + sfx, timer.transform));
        Set(menu, compact ? "offlineIndicator_compact" : "offlineIndicator", i, Inspector.Add<UISlider>("offline" + sfx, offline.transform));
        Set(menu, compact ? "lbl_MoveMax_compact" : "lbl_MoveMax", i, Inspector.Add<UILabel>("move_clock" + sfx, movemax.transform));
    }

    // Puts an object into slot i of one of PlayMenuManager's two-slot arrays.
    static void Set(PlayMenuManager menu, string field, int i, Object value)
    {
        System.Reflection.FieldInfo f = typeof(PlayMenuManager).GetField(field);
        // A null field gets a new two-slot array of the field's element type; an existing array is
        // filled in place. Only public fields are found.
        System.Array a = (System.Array)f.GetValue(menu) ?? System.Array.CreateInstance(f.FieldType.GetElementType(), 2);
        a.SetValue(value, i);
        f.SetValue(menu, a);
    }

    /// <summary>
    /// Prints nothing more than the scene number when there is no position yet. Each Find throws if
    /// its component is missing.
    /// </summary>
    public static void Show(TextWriter s)
    {
        CheckersManager checkers = (CheckersManager)Host.Find("CheckersManager");
        BoardVisual board = (BoardVisual)Host.Find("BoardVisual");
        PlayMenuManager menu = (PlayMenuManager)Host.Find("PlayMenuManager");
        CheckersManager.Position p = checkers.GetPosition();
        if (p == null) return;

        s.WriteLine("  " + SessionManager.GetGameMode() + ", rules " + checkers.GetRules() + ", fen " + checkers.fen);
        // Rows from black's side (top, squares 1-4) to white's; w/b men, W/B kings, a number an empty dark square.
        for (int row = 0; row < 8; row++)
        {
            string line = "   ";
            for (int col = 0; col < 8; col++)
            {
                // SquareAt returns 0 for a light square, printed as "  .". An empty dark square
                // shows its number right-aligned in three characters, and a piece indexes "Bb wW"
                // by v + 2: v = 1 gives 'w', v = -2 gives 'B'.
                int sq = CheckersManager.SquareAt(row, col);
                int v = sq == 0 ? 0 : p.sq[sq];
                line += sq == 0 ? "  ." : v == 0 ? sq.ToString().PadLeft(3) : "  " + "Bb wW"[v + 2];
            }
            s.WriteLine(line);
        }
        // active_side 1 means white to move; any other value prints black.
        string turn = "  " + (checkers.active_side == 1 ? "white" : "black") + " to move" + (board.piece_movement || board.piece_animation_pending ? " (pieces moving)" : "");
        if (checkers.LastMoveText() != string.Empty) turn += ", last move " + checkers.LastMoveText();
        if (board.GetSelection().Length > 0) turn += ", entered " + string.Join("-", board.GetSelection());
        s.WriteLine(turn);
        if (checkers.gameover) s.WriteLine("  game over " + checkers.game_condition + " outcome " + checkers.game_outcome);
        if (menu.panel_gameOver.gameObject.activeInHierarchy)
            s.WriteLine("  game over panel: " + Host.Marks(menu.panel_gameOver, "info_Wins", "info_Looses", "info_Draw", "info2_Checkmated", "info2_RESIGNED",
                "info2_DISCONNECTED", "info2_TimeOver", "info2_DrawByAgreement", "info2_DrawByStalemate", "info2_DrawBy50"));

        List<string> open = new List<string>();
        if (menu.gamePause.activeInHierarchy) open.Add("pause");
        if (menu.panelSettings.gameObject.activeInHierarchy) open.Add("settings");
        if (menu.gamePause_DrawRequest_in.gameObject.activeInHierarchy) open.Add("draw request in");
        if (menu.gamePause_DrawRequest_out.gameObject.activeInHierarchy) open.Add("draw request out");
        if (menu.gamePause_DrawRequest_reject.gameObject.activeInHierarchy) open.Add("draw rejected");
        if (menu.gamePause_RematchRequest_in.gameObject.activeInHierarchy) open.Add("rematch request in");
        if (menu.gamePause_RematchRequest_out.gameObject.activeInHierarchy) open.Add("rematch request out");
        if (menu.gamePause_RematchRequest_reject.gameObject.activeInHierarchy) open.Add("rematch rejected");
        if (menu.pgn_Player.gameObject.activeInHierarchy)
            open.Add("pgn player " + (menu.pgnPlayer_icon_pause[0].gameObject.activeSelf ? "playing" : "stopped"));
        if (menu.button_MakeMove[0].activeInHierarchy || menu.button_MakeMove[1].activeInHierarchy) open.Add("make-move button");
        if (menu.chatBox.activeInHierarchy) open.Add("chat");
        else if (menu.chatbox_newMessageIcon[0].activeInHierarchy) open.Add("chat button (new message)");
        if (menu.panel_screen_ads.gameObject.activeInHierarchy) open.Add("leaving");
        if (menu.panel_gameOver.btn_offerRematch.gameObject.activeInHierarchy)
            open.Add(menu.panel_gameOver.btn_offerRematch.GetComponent<Collider>().enabled ? "rematch button" : "rematch button greyed");
        for (int i = 0; i < 2; i++)
            if (menu.offlineIndicator_root[i].activeSelf)
                open.Add((i == 0 ? "own" : "opponent's") + " reconnection bar " + menu.offlineIndicator[i].value.ToString("0.00"));
        if (open.Count > 0) s.WriteLine("  open: " + string.Join(", ", open));
        // A preference value of 1 means 3D or portrait; viewside_current 0 means the view is from
        // white's side.
        s.WriteLine("  view " + (SessionManager.pref_cam_3dMode == 1 ? "3D" : "2D") + (SessionManager.pref_cam_portraitMode == 1 ? " portrait" : " landscape")
            + (menu.dragMauseOrbit.drag_enabled ? " unlocked" : " locked") + " from " + (menu.dragMauseOrbit.viewside_current == 0 ? "white" : "black")
            + (menu.sprite_viwSwitch_3d.activeInHierarchy ? ", button shows 3D" : ", button shows 2D"));
    }
}
