/*
 * Runs the in-match interface of a checkers game. It shows and hides the play, pause, draw and
 * rematch, game-over, settings, chat and PGN replay panels, and mirrors state held by
 * CheckersManager, SessionManager and NetConnector. Start sets up the buttons for the game mode,
 * screen orientation and camera lock. Update runs every frame: it formats both clocks and the
 * current move time, toggles the online disconnection indicators, drives the game-over fade, and
 * waits on the fullscreen ad before loading a scene. Every exit, restart and accepted rematch goes
 * through AdsShowFullScreen, and Update then reloads either this level or level 0 depending on
 * restart_pending.
 */
using UnityEngine;

public class PlayMenuManager : MonoBehaviour
{
    public enum MenuState
    {
        Game,
        Pause,
        GameOver,
        ServerProblem,
        ChatMessage,
    }

    public UIRoot ui_root;
    public UIAtlas atlas_flags;
    public float cam_2d_size_lanscape = 5.66f;
    public float cam_2d_size_portrait = 8.95f;
    public float cam_3d_offset_lanscape = 0.0f;
    public float cam_3d_offset_portrait = -8.0f;

    float timer_disconnect_blink = 0.5f;

    public float drawOffer_timeout = 20;

    public BoardVisual boardVisual;
    public DragMouseOrbit dragMauseOrbit;
    /// <summary>
    /// Start passes the negation of this flag to CamEnable, so true means drag-orbiting starts
    /// disabled.
    /// </summary>
    public bool settings_camLocked = true;

    public CheckersManager checkersManager;
    public MenuSettings menuSettings;

    public ColorManager colorManager;

    /// <summary>
    /// Index 0 and 1 are the two sides, and each compact array parallels its full-size one.
    /// UpdateTurnInfo shows only the entry of the side to move, and Update writes the move time
    /// into the label at that same index.
    /// </summary>
    public GameObject[] element_MoveMax;
    public GameObject[] element_MoveMax_compact;
    public UILabel[] lbl_MoveMax;
    public UILabel[] lbl_MoveMax_compact;

    /// <summary>
    /// Per side, Update swaps a stats root for its offline-indicator root while that player is
    /// reported disconnected.
    /// </summary>
    public GameObject[] playerstats_root;
    public GameObject[] playerstats_root_compact;

    public GameObject[] offlineIndicator_root;
    public UISlider[] offlineIndicator;

    public GameObject[] offlineIndicator_root_compact;
    public UISlider[] offlineIndicator_compact;

    public UIPanel panel_game;
    public ElementGameOver panel_gameOver;
    public UIPanel pgn_Player;
    public GameObject gamePause;
    public GameObject gamePause_set_online;
    public GameObject gamePause_set_offline;
    public GameObject button_offerDraw;

    public UIPanel panelSettings;

    public UIPanel gamePause_DrawRequest_out;
    public UIPanel gamePause_DrawRequest_in;
    public UIPanel gamePause_DrawRequest_reject;

    public UIPanel gamePause_RematchRequest_out;
    public UIPanel gamePause_RematchRequest_in;
    public UIPanel gamePause_RematchRequest_reject;

    public UIPanel panel_Promotion;

    //switches
    public static bool terminate_undoReplay = true;
    /// <summary>
    /// Visible only when SessionManager.pref_cam_3dMode is 1; ui_2D_only is the reverse.
    /// OnSwitchViewMode skips null entries.
    /// </summary>
    public GameObject[] ui_3D_only;
    public GameObject[] ui_2D_only;
    /// <summary>
    /// SwitchOrient activates these from pref_cam_portraitMode, 0 for landscape and 1 for portrait,
    /// and skips null entries.
    /// </summary>
    public GameObject[] ui_LANSCAPE_only;
    public GameObject[] ui_PORTRAIT_only;

    public GameObject icon_portrait;
    public GameObject icon_lanscape;

    public GameObject sprite_lockView_Locked;
    public GameObject sprite_lockView_Unlocked;

    public GameObject sprite_viwSwitch_2d;
    public GameObject sprite_viwSwitch_3d;

    public GameObject button_moveUndo;
    public GameObject button_moveRedo;
    /// <summary>
    /// Index 0 is used in landscape and index 1 in portrait. SwitchOrient toggles the parent of
    /// each button, and ActivateMakeMoveBtn toggles the buttons themselves.
    /// </summary>
    public GameObject[] button_MakeMove;

    public GameObject button_chat;
    public GameObject button_cam2pMode;
    public GameObject[] button_cam2pMode_lables;
    public ViewGroupButton viewGroupButton;

    public GameObject pauseMenu_OfflineGroup;
    public GameObject pauseMenu_OnlineGroup;

    public SoundPanelFx gameoverSoundFx;




    /// <summary>
    /// Resets the camera switch mode before Start runs. Start hides the chat button again unless
    /// the match is online.
    /// </summary>
    private void Awake()
    {
        button_chat.SetActive(true);
        SessionManager.pref_camSwichMode = 0;
    }

    void Start()
    {
        // terminate_undoReplay is static, so its value carries across scene reloads. While it is
        // true the undo and redo buttons stay hidden, and UpdateUI never shows redo.
        if (terminate_undoReplay == true)
        {
            button_moveUndo.SetActive(false);
            button_moveRedo.SetActive(false);
        }

        // Clears the chat history so that no earlier lines remain when the scene starts.
        chatbox_textList.Clear();
        button_chat.SetActive(false);
        if (SessionManager.GetGameMode() == SessionManager.GameMode.Online)
        {
            button_moveUndo.SetActive(false);
            button_moveRedo.SetActive(false);
            button_chat.SetActive(true);

            pauseMenu_OfflineGroup.SetActive(false);
            pauseMenu_OnlineGroup.SetActive(true);
        }
        else
        {
            pauseMenu_OfflineGroup.SetActive(true);
            pauseMenu_OnlineGroup.SetActive(false);
        }

        button_cam2pMode.SetActive(false);
        element_MoveMax[0].SetActive(false);
        element_MoveMax[1].SetActive(false);
        element_MoveMax_compact[0].SetActive(false);
        element_MoveMax_compact[1].SetActive(false);

        // The lock sprites are set after CamEnable, so they reflect the drag state the camera
        // actually ended in.
        dragMauseOrbit.CamEnable(!settings_camLocked);
        sprite_lockView_Locked.SetActive(!dragMauseOrbit.drag_enabled);
        sprite_lockView_Unlocked.SetActive(dragMauseOrbit.drag_enabled);

        // The forced call applies the stored portrait preference instead of toggling it.
        SwitchOrient(true, (SessionManager.pref_cam_portraitMode == 1));
        dragMauseOrbit.ApplyViewMode(true);

        chatBox.SetActive(false);
        foreach (GameObject go in chatbox_newMessageIcon)
        {
            go.SetActive(false);
        }

        // Both stats roots start visible and the offline indicators start hidden. Update swaps
        // them only in online games.
        playerstats_root[0].SetActive(true);
        playerstats_root[1].SetActive(true);
        playerstats_root_compact[0].SetActive(true);
        playerstats_root_compact[1].SetActive(true);

        offlineIndicator_root[0].SetActive(false);
        offlineIndicator_root[1].SetActive(false);
        offlineIndicator_root_compact[0].SetActive(false);
        offlineIndicator_root_compact[1].SetActive(false);

        UpdateTurnInfo();
    }

    /// <summary>
    /// gameOverTiemer starts the fade in Update. gameOver_Done stops it once GameOverMenu has run,
    /// and gameOver_timeout is the fade length in seconds.
    /// </summary>
    bool gameOver_Done = false;
    bool gameOverTiemer = false;
    float gameOver_time = 0;
    float gameOver_timeout = 2;
    float player_a_win_count = 0;

    public UIPanel panel_screen_ads;
    /// <summary>
    /// AdsShowFullScreen sets screen_ads_pending. Update then adds frame time to screen_ads_timer
    /// until the scene change.
    /// </summary>
    bool screen_ads_pending = false;
    float screen_ads_timer = 0;

    bool show_timer = true;
    void Update()
    {
        if (screen_ads_pending == true)
        {
            screen_ads_timer += Time.deltaTime;
            // The wait ends when the timer reaches SessionManager.ads_screen_timeMax, or at once
            // when GetPuser returns 1. AdsShowFullScreen presets the timer to 9999 when no ad was
            // shown, so the load then happens on the next frame unless timeMax exceeds that.
            if ((screen_ads_timer >= SessionManager.ads_screen_timeMax) || (SessionManager.GetPuser() == 1))
            {
                screen_ads_pending = false;
                // restart_pending is set by restart and by accepted rematches; those reload the
                // current level, and every other exit returns to level 0.
                if (restart_pending)
                {
                    Application.LoadLevel(Application.loadedLevel);
                }
                else
                {
                    Application.LoadLevel(0);   //back to main menu
                }
            }
        }

        // The game panel alpha is timeout minus elapsed time, so at 1.5 s it is 0.5. On the first
        // frame past 2 s, GameOverMenu runs and sets gameOver_Done, which stops this block.
        if (gameOverTiemer)
        {
            if (gameOver_Done == false)
            {
                gameOver_time += Time.deltaTime;
                panel_game.alpha = (gameOver_timeout - gameOver_time);
                if (gameOver_time > gameOver_timeout)
                {
                    GameOverMenu();
                }
            }
        }

        int minutes;
        int seconds;
        string minute;
        string second;

        // Builds mm:ss for each side. For example, 125.7 s gives minutes 2 and seconds 5, shown as
        // "02:05". Past 99 minutes the minutes field grows, so 100 minutes gives "100:00".
        for (int side = 0; side < 2; side++)
        {
            minutes = Mathf.FloorToInt(checkersManager.playerTimeManager.GetPlayerTime(side) / 60);
            seconds = Mathf.FloorToInt(checkersManager.playerTimeManager.GetPlayerTime(side) - minutes * 60);

            minute = string.Empty;
            second = string.Empty;

            if (minutes < 10)
                minute = "0";
            if (seconds < 10)
                second = "0";
            info_timer[side].text = minute + minutes.ToString() + ":" + second + seconds.ToString();
            info_timer_compact[side].text = minute + minutes.ToString() + ":" + second + seconds.ToString();
        }

        // GetActiveSide true maps to index 1 and false to index 0, the same mapping UpdateTurnInfo
        // uses to pick the visible move-time element.
        int progress = 1;
        if (checkersManager.GetActiveSide() == false)
            progress = 0;

        float time = checkersManager.playerTimeManager.GetPlayerCurrentMoveTime();
        minutes = Mathf.FloorToInt(time / 60);
        seconds = Mathf.FloorToInt(time - minutes * 60);

        minute = string.Empty;
        if (minutes < 10)
            minute = "0";

        second = string.Empty;
        if (seconds < 10)
            second = "0";

        // The prefix is "-" while IsMovemaxActive returns true and "+" otherwise. For example, 42
        // s is shown as "-00:42" or "+00:42".
        string sign = "+";
        if (checkersManager.playerTimeManager.IsMovemaxActive())
            sign = "-";
        lbl_MoveMax[progress].text = sign + minute + minutes.ToString() + ":" + second + seconds.ToString();
        lbl_MoveMax_compact[progress].text = sign + minute + minutes.ToString() + ":" + second + seconds.ToString();

        if (SessionManager.GetGameMode() == SessionManager.GameMode.Online)
        {

            // GetDisconnectionIndicatorState(true) drives index 1 and (false) drives index 0.
            // Index 1 shows its indicator only when the false state is not also set, so when both
            // are reported only index 0 shows one.
            if (NetConnector.instance.GetDisconnectionIndicatorState(true) && NetConnector.instance.GetDisconnectionIndicatorState(false) == false)
            {
                playerstats_root[1].SetActive(false);
                playerstats_root_compact[1].SetActive(false);

                offlineIndicator_root[1].SetActive(true);
                offlineIndicator_root_compact[1].SetActive(true);


                offlineIndicator[1].value = NetConnector.instance.GetDisconnectionIndicatorValue(true);
                offlineIndicator_compact[1].value = NetConnector.instance.GetDisconnectionIndicatorValue(true);
            }
            else
            {
                playerstats_root[1].SetActive(true);
                playerstats_root_compact[1].SetActive(true);

                offlineIndicator_root[1].SetActive(false);
                offlineIndicator_root_compact[1].SetActive(false);
            }

            if (NetConnector.instance.GetDisconnectionIndicatorState(false))
            {
                playerstats_root[0].SetActive(false);
                playerstats_root_compact[0].SetActive(false);

                offlineIndicator_root[0].SetActive(true);
                offlineIndicator_root_compact[0].SetActive(true);

                offlineIndicator[0].value = NetConnector.instance.GetDisconnectionIndicatorValue(false);
                offlineIndicator_compact[0].value = NetConnector.instance.GetDisconnectionIndicatorValue(false);
            }
            else
            {
                playerstats_root[0].SetActive(true);
                playerstats_root_compact[0].SetActive(true);

                offlineIndicator_root[0].SetActive(false);
                offlineIndicator_root_compact[0].SetActive(false);
            }
        }

        // Sends one log, once, after 300 s spent in this scene. It records the 3D flag, whether
        // the screen is LandscapeLeft, the piece style and the aspect ratio formatted with "#.##";
        // for example, 1920x1080 gives "1.78".
        if (logSent == false)
        {
            tLog += Time.deltaTime;
            if (tLog > 300)
            {
                logSent = true;

                SessionManager.SetLogScreen(
                    "3DPIECES_" + (SessionManager.pref_cam_3dMode == 1)
                    + " LANDSCAPE_" + (Screen.orientation == ScreenOrientation.LandscapeLeft)
                    + " 3DPIECES_STYLE_" + SessionManager.style_pieces
                    + " SCRASP_" + ((float)Screen.width / (float)Screen.height).ToString("#.##")
                    );
                SessionManager.LogAdsCacheInfo(2);  //PLAY MENU
            }
        }
    }

    /// <summary>
    /// Exactly one element of each pair is active, the one for the side to move.
    /// </summary>
    public void UpdateTurnInfo()
    {
        element_MoveMax[0].SetActive(!checkersManager.GetActiveSide());
        element_MoveMax[1].SetActive(checkersManager.GetActiveSide());

        element_MoveMax_compact[0].SetActive(!checkersManager.GetActiveSide());
        element_MoveMax_compact[1].SetActive(checkersManager.GetActiveSide());

    }

    /// <summary>
    /// OnButtonResume runs before the fade. It closes the pause, draw and settings panels, brings
    /// the game panel back and resumes CheckersManager.
    /// </summary>
    public void OnGameOver(bool immidiate)
    {
        // GameOutcome runs first so that game_outcome is set before it is reported online and
        // before it picks the sound.
        checkersManager.GameOutcome();

        if (SessionManager.GetGameMode() == SessionManager.GameMode.Online)
        {
            SessionManager.OnGameDone(checkersManager.game_outcome);
        }

        OnButtonResume();
        immidiate = false;
        //debug manipulation
        if (immidiate == false)
        {
            gameOver_Done = false;
            gameOverTiemer = true;
            panel_game.gameObject.SetActive(true);
            gamePause.gameObject.SetActive(false);
            gamePause_DrawRequest_out.gameObject.SetActive(false);
            gamePause_DrawRequest_in.gameObject.SetActive(false);
            gamePause_DrawRequest_reject.gameObject.SetActive(false);
            panel_Promotion.gameObject.SetActive(false);

            // The sound is delayed by 0.5 s when one side was defeated, and has no delay for every
            // other condition.
            float delay = 0f;
            if ((checkersManager.game_condition == CheckersManager.GameCondition.B_DEFEATED) || (checkersManager.game_condition == CheckersManager.GameCondition.W_DEFEATED))
                delay = 0.5f;

            // Outcome -1, 0 and 1 play effects 0, 1 and 2. Any other value plays nothing.
            switch (checkersManager.game_outcome)
            {
                case -1: gameoverSoundFx.RunFx(0, delay); break;
                case 0: gameoverSoundFx.RunFx(1, delay); break;
                case 1: gameoverSoundFx.RunFx(2, delay); break;
            }
        }
        else
        {
            GameOverMenu();
        }
        SessionManager.AdsBannerShow(true);
    }

    /// <summary>
    /// Moves both full-size stats panels to y -24, or to -250 in 3D and -320 in 2D when enabled is
    /// true. The ratio is long side over short side, so it does not depend on orientation. For
    /// example, 1024x768 gives 1.33, below 1.4, so the panels scale to 0.8; 1920x1080 gives 1.78
    /// and keeps scale 1.
    /// </summary>
    void AdsBannerUI(bool enabled)
    {
        float yaxis = -24f;   //(IGP) center align with exit button
        if (enabled == true)
        {
            if (SessionManager.pref_cam_3dMode == 1)
                yaxis = -250f;//(IGP) center align with exit button
            else
                yaxis = -320f;//(IGP) center align with exit button
        }
        Vector3 pos = element_PlayerStats[0].transform.localPosition;
        pos.y = yaxis;
        element_PlayerStats[0].transform.localPosition = pos;
        pos = element_PlayerStats[1].transform.localPosition;
        pos.y = yaxis;
        element_PlayerStats[1].transform.localPosition = pos;

        float scRatio = (float)Screen.width / (float)Screen.height;
        if (Screen.height > Screen.width)
            scRatio = (float)Screen.height / (float)Screen.width;

        if (scRatio < 1.4f)
        {
            element_PlayerStats[0].transform.localScale = Vector3.one * 0.8f;
            element_PlayerStats[1].transform.localScale = Vector3.one * 0.8f;
        }
        else
        {
            element_PlayerStats[0].transform.localScale = Vector3.one * 1.0f;
            element_PlayerStats[1].transform.localScale = Vector3.one * 1.0f;
        }
    }

    /// <summary>
    /// Hides every play panel, shows the ad screen and starts the wait that Update ends with a
    /// scene load. The timer starts at 0 when AdShowFullscreen returns true, so the full
    /// ads_screen_timeMax is waited.
    /// </summary>
    void AdsShowFullScreen()
    {
        panel_game.gameObject.SetActive(false);
        pgn_Player.gameObject.SetActive(false);
        gamePause.gameObject.SetActive(false);
        gamePause_DrawRequest_out.gameObject.SetActive(false);
        gamePause_DrawRequest_in.gameObject.SetActive(false);
        gamePause_DrawRequest_reject.gameObject.SetActive(false);
        panel_Promotion.gameObject.SetActive(false);
        panel_screen_ads.gameObject.SetActive(true);
        screen_ads_pending = true;
        if (SessionManager.AdShowFullscreen(2))  //PLAY MENU
            screen_ads_timer = 0;
        else
            screen_ads_timer = 9999;
    }

    /// <summary>
    /// Passes true, the same argument OnButtonResign uses in two-player mode when the side to move
    /// is not white.
    /// </summary>
    public void OnOpponentResign()
    {
        checkersManager.GameResign(true);
    }

    public void OnMoveMade()
    {
        UpdateUI();
    }

    /// <summary>
    /// Redo is shown only when moverec_redo_available is nonzero, and only while
    /// terminate_undoReplay is false.
    /// </summary>
    public void UpdateUI()
    {
        if (terminate_undoReplay == false)
        {
            if (checkersManager.moverec_redo_available == 0)
            {
                button_moveRedo.SetActive(false);
            }
            else
            {
                button_moveRedo.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Resets the fade timer and marks the game over as done so Update stops fading. It then swaps
    /// the game and pause panels for the game-over panel, built from outcome and condition. The
    /// optional fullscreen ad here does not set screen_ads_pending, so no scene load follows it.
    /// </summary>
    void GameOverMenu()
    {
        gameOver_time = 0;
        gameOver_Done = true;

        panel_game.gameObject.SetActive(false);
        gamePause_DrawRequest_out.gameObject.SetActive(false);
        gamePause_DrawRequest_in.gameObject.SetActive(false);
        gamePause_DrawRequest_reject.gameObject.SetActive(false);

        gamePause.gameObject.SetActive(false);

        panel_gameOver.Init(checkersManager.game_outcome, checkersManager.game_condition);
        panel_gameOver.gameObject.SetActive(true);

        dragMauseOrbit.CamDemo(true);
        SessionManager.AdsBannerShow(true);
        if (SessionManager.ads_fs2_beforeGO_enabled)
        {
            SessionManager.AdShowFullscreen(2); //PLAY MENU
        }
    }

    /// <summary>
    /// Index 0 gets the local player's name and flag. Index 1 gets p2_player_name and, online, the
    /// remote flag; offline it gets a random atlas sprite stored in SessionManager.flag_rand. In
    /// two-player mode both names become fixed labels and both flags use the local code.
    /// </summary>
    public void InfoPlayerStatsSet()
    {
        string name1 = SessionManager.GetPlayerName(false).Trim();
        string name0 = SessionManager.p2_player_name.Trim();

        if (SessionManager.GetGameMode() == SessionManager.GameMode.TwoP)
        {
            name1 = "Player 1";
            name0 = "Player 2";
        }

        if (SessionManager.GetGameMode() == SessionManager.GameMode.OneP)
        {
            show_timer = false;
        }
        else
        {
            show_timer = true;
        }

        // show_timer ends true in every mode, so both timer sets are always shown.
        show_timer = true;
        set_timer[0].SetActive(show_timer);
        set_timer[1].SetActive(show_timer);

        info_playername[0].text = name1;
        info_playername[1].text = name0;

        info_playername_compact[0].text = name1;
        info_playername_compact[1].text = name0;

        flag[0].spriteName = SessionManager.GetFlagCode(false).ToLower();
        flag_compact[0].spriteName = SessionManager.GetFlagCode(false).ToLower();

        if (SessionManager.GetGameMode() == SessionManager.GameMode.Online)
        {
            flag[1].spriteName = SessionManager.GetFlagCode(true).ToLower();
            flag_compact[1].spriteName = SessionManager.GetFlagCode(true).ToLower();
        }
        else
        {
            SessionManager.flag_rand = atlas_flags.GetRandomSprite(string.Empty);
            flag[1].spriteName = SessionManager.flag_rand;
            flag_compact[1].spriteName = SessionManager.flag_rand;
        }

        if (SessionManager.GetGameMode() == SessionManager.GameMode.TwoP)
        {
            flag[1].spriteName = SessionManager.GetFlagCode(false).ToLower();
            flag_compact[1].spriteName = SessionManager.GetFlagCode(false).ToLower();
        }
    }

    /// <summary>
    /// Flips pref_cam_3dMode between 0 and 1, then asks the orbit camera to apply the new mode.
    /// </summary>
    public void OnButtonViewSwitch()
    {
        if (SessionManager.pref_cam_3dMode == 1)
        {
            SessionManager.pref_cam_3dMode = 0;
        }
        else
        {
            SessionManager.pref_cam_3dMode = 1;
        }
        dragMauseOrbit.ApplyViewMode(false);
    }

    /// <summary>
    /// OnButtonResume is part of this, so switching view also closes the pause menu and resumes
    /// play. Each switch sprite shows the mode the next press would select.
    /// </summary>
    public void OnSwitchViewMode()
    {
        for (int i = 0; i < ui_3D_only.Length; i++)
        {
            if (ui_3D_only[i] != null)
            {
                ui_3D_only[i].SetActive(SessionManager.pref_cam_3dMode == 1);
            }
        }
        for (int i = 0; i < ui_2D_only.Length; i++)
        {
            if (ui_2D_only[i] != null)
            {
                ui_2D_only[i].SetActive(!(SessionManager.pref_cam_3dMode == 1));
            }
        }

        OnButtonResume();

        sprite_viwSwitch_2d.SetActive(SessionManager.pref_cam_3dMode == 1);
        sprite_viwSwitch_3d.SetActive(!(SessionManager.pref_cam_3dMode == 1));
        viewGroupButton.Close();

        // Compact stats are used in 2D landscape or when long side over short side is below 1.7.
        // For example, 1024x768 gives 1.33 and is compact even in 3D; 1920x1080 gives 1.78 and
        // shows the full panels unless the view is 2D landscape.
        bool forceCompact = false;
        if ((SessionManager.pref_cam_3dMode != 1) && (SessionManager.pref_cam_portraitMode != 1))
            forceCompact = true;
        float scRatio = (float)Screen.width / (float)Screen.height;
        if (Screen.height > Screen.width)
            scRatio = (float)Screen.height / (float)Screen.width;
        if (scRatio < 1.7f)
            forceCompact = true;
        if (forceCompact)
        {
            element_PlayerStats[0].SetActive(false);
            element_PlayerStats[1].SetActive(false);
            element_PlayerStats_compact[0].SetActive(true);
            element_PlayerStats_compact[1].SetActive(true);
        }
        else
        {
            element_PlayerStats[0].SetActive(true);
            element_PlayerStats[1].SetActive(true);
            element_PlayerStats_compact[0].SetActive(false);
            element_PlayerStats_compact[1].SetActive(false);
        }

        // The bool returned by SessionManager.AdsBannerShow(false) becomes the banner flag for the
        // stats layout.
        AdsBannerUI(SessionManager.AdsBannerShow(false));
    }


    void SetEnv()
    {
    }

    public void OnButtonSwitchOrient()
    {
        SwitchOrient(false, false);
    }

    /// <summary>
    /// With forced false the stored portrait preference is toggled; with forced true it is set from
    /// portrait. Everything after that reads the stored value, so the screen, icons and panels
    /// always match SessionManager.pref_cam_portraitMode.
    /// </summary>
    void SwitchOrient(bool forced, bool portrait)
    {
        if (forced == false)
        {
            if (SessionManager.pref_cam_portraitMode == 1)
            {
                SessionManager.pref_cam_portraitMode = 0;
            }
            else
            {
                SessionManager.pref_cam_portraitMode = 1;
            }
        }
        else
        {
            if (portrait == false)
                SessionManager.pref_cam_portraitMode = 0;
            else
                SessionManager.pref_cam_portraitMode = 1;
        }

        if (SessionManager.pref_cam_portraitMode == 0)
        {
            // In landscape the portrait icon is shown and in portrait the landscape icon is shown,
            // each offering the other orientation.
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            icon_portrait.SetActive(true);
            icon_lanscape.SetActive(false);
        }
        else
        {
            Screen.orientation = ScreenOrientation.Portrait;
            icon_portrait.SetActive(false);
            icon_lanscape.SetActive(true);
        }

        for (int i = 0; i < ui_PORTRAIT_only.Length; i++)
        {
            if (ui_PORTRAIT_only[i] != null)
            {
                ui_PORTRAIT_only[i].SetActive(SessionManager.pref_cam_portraitMode == 1);
            }
        }
        for (int i = 0; i < ui_LANSCAPE_only.Length; i++)
        {
            if (ui_LANSCAPE_only[i] != null)
            {
                ui_LANSCAPE_only[i].SetActive(SessionManager.pref_cam_portraitMode == 0);
            }
        }
        boardVisual.OnSwitchOrient();
        dragMauseOrbit.OnSwitchOrient();
        AdsBannerUI(SessionManager.AdsBannerShow(false));

        SetEnv();
        viewGroupButton.Close();

        // Unlike OnSwitchViewMode, this picks compact stats only by the 2D-landscape rule, with no
        // aspect-ratio check.
        if ((SessionManager.pref_cam_3dMode != 1) && (SessionManager.pref_cam_portraitMode != 1))
        {
            element_PlayerStats[0].SetActive(false);
            element_PlayerStats[1].SetActive(false);
            element_PlayerStats_compact[0].SetActive(true);
            element_PlayerStats_compact[1].SetActive(true);
        }
        else
        {
            element_PlayerStats[0].SetActive(true);
            element_PlayerStats[1].SetActive(true);
            element_PlayerStats_compact[0].SetActive(false);
            element_PlayerStats_compact[1].SetActive(false);
        }

        if (SessionManager.pref_cam_portraitMode == 1)
        {
            button_MakeMove[0].transform.parent.gameObject.SetActive(false);
            button_MakeMove[1].transform.parent.gameObject.SetActive(true);
        }
        else
        {
            button_MakeMove[0].transform.parent.gameObject.SetActive(true);
            button_MakeMove[1].transform.parent.gameObject.SetActive(false);
        }
    }

    public UIInput chatbox_input;

    /// <summary>
    /// Null or whitespace-only input is ignored. Other text is sent untrimmed and the field is
    /// cleared afterward.
    /// </summary>
    public void OnButtonChatSend()
    {
        if (chatbox_input.value == null || chatbox_input.value.Trim() == string.Empty)
            return;

        NetConnector.instance.ChatMessageSend(chatbox_input.value, false);
        chatbox_input.value = string.Empty;
    }
    public void OnChatMessageRecieved(string message)
    {
    }

    /// <summary>
    /// Ignored while GetVisualsState is false. After a game over it restores the game panel at full
    /// alpha, hides the game-over panel, cancels the pending sounds and stops the demo camera
    /// before the move is undone.
    /// </summary>
    public void OnButtonMoveUndo()
    {
        if (checkersManager.GetVisualsState() == false)
            return;

        if (checkersManager.gameover)
        {
            panel_game.gameObject.SetActive(true);
            panel_game.alpha = 1;
            panel_gameOver.gameObject.SetActive(false);
            gameoverSoundFx.Cancel();
            dragMauseOrbit.CamDemo(false);
        }

        checkersManager.MoveUndo();
    }

    public void HideMoveMax()
    {
        element_MoveMax[0].SetActive(false);
        element_MoveMax[1].SetActive(false);
        element_MoveMax_compact[0].SetActive(false);
        element_MoveMax_compact[1].SetActive(false);
    }

    public void OnButtonMoveRedo()
    {
        if (checkersManager.GetVisualsState() == false)
            return;

        checkersManager.MoveRedo();
    }

    /// <summary>
    /// In PGN replay this goes straight to the fullscreen ad and then the scene load. Otherwise it
    /// opens the pause menu with the online or offline set and pauses the game. The offer-draw
    /// collider is disabled once the local player has made two offers.
    /// </summary>
    public void OnButtonPause()
    {
        if (checkersManager.GetVisualsState() == false)
            return;

        if (SessionManager.GetGameMode() == SessionManager.GameMode.PGN_replay)
        {
            pgn_Player.gameObject.SetActive(false);
            AdsShowFullScreen();
        }
        else
        {
            panel_game.gameObject.SetActive(false);
            if (SessionManager.GetGameMode() == SessionManager.GameMode.Online)
            {
                gamePause_set_online.SetActive(true);
                gamePause_set_offline.SetActive(false);

            }
            else
            {
                gamePause_set_online.SetActive(false);
                gamePause_set_offline.SetActive(true);

            }
            if (SessionManager.GetDrawOfferCount(false) >= 2)
                button_offerDraw.GetComponent<Collider>().enabled = false;

            gamePause.gameObject.SetActive(true);

            SessionManager.AdsBannerShow(true);
            checkersManager.PauseGame();
        }
        dragMauseOrbit.CamDemo(true);
    }

    /// <summary>
    /// Closes every pause, draw and settings overlay, then restores the replay controls in PGN
    /// replay or the game panel otherwise. It hides the banner and resumes the game.
    /// </summary>
    public void OnButtonResume()
    {
        gamePause_DrawRequest_out.gameObject.SetActive(false);
        gamePause_DrawRequest_in.gameObject.SetActive(false);
        gamePause_DrawRequest_reject.gameObject.SetActive(false);

        panelSettings.gameObject.SetActive(false);

        gamePause.gameObject.SetActive(false);

        if (SessionManager.GetGameMode() == SessionManager.GameMode.PGN_replay)
        {
            pgn_Player.gameObject.SetActive(true);
        }
        else
        {
            panel_game.gameObject.SetActive(true);
        }

        SessionManager.AdsBannerShow(false);
        checkersManager.ResumeGame();
        dragMauseOrbit.CamDemo(false);
    }

    bool restart_pending = false;
    /// <summary>
    /// Through OnButtonExit, the outcome is reported and the ad screen shown, and restart_pending
    /// makes Update reload this level instead of the main menu.
    /// </summary>
    public void OnButtonRestart()
    {
        restart_pending = true;
        OnButtonExit();
    }

    public UISprite[] pgnPlayer_icon_play;
    public UISprite[] pgnPlayer_icon_pause;
    /// <summary>
    /// Play icons show while autoplay is off and pause icons while it is on. Both arrays are
    /// indexed by the play array's length, so they must match in size.
    /// </summary>
    public void PgnPlayerIcons(bool autoplay)
    {
        for (int i = 0; i < pgnPlayer_icon_play.Length; i++)
        {
            pgnPlayer_icon_play[i].gameObject.SetActive(autoplay == false);
            pgnPlayer_icon_pause[i].gameObject.SetActive(autoplay == true);
        }
    }

    public void OnButtonPgnPlayerExit()
    {
        pgn_Player.gameObject.SetActive(false);
        checkersManager.PauseGame();
    }

    public void OnButton2PcamMode()
    {
    }

    public void OnButtonViewLock()
    {
        // The lock sprites read drag_enabled back after the toggle.
        dragMauseOrbit.CamEnable(!dragMauseOrbit.drag_enabled);
        sprite_lockView_Locked.SetActive(!dragMauseOrbit.drag_enabled);
        sprite_lockView_Unlocked.SetActive(dragMauseOrbit.drag_enabled);
    }

    public GameObject chatBox;
    public GameObject[] chatbox_newMessageIcon;

    public void OnButtonViewReset()
    {
        dragMauseOrbit.ResetView();
    }

    /// <summary>
    /// Saves and then goes to the ad screen, without the OnGameDone report that OnButtonExit makes.
    /// </summary>
    public void OnButtonSaveAndExit()
    {
        checkersManager.SaveGame();

        AdsShowFullScreen();
    }

    /// <summary>
    /// Reports the outcome, then shows the ad screen. Update later loads level 0, or reloads this
    /// level when restart_pending is set.
    /// </summary>
    public void OnButtonExit()
    {
        SessionManager.OnGameDone(checkersManager.game_outcome);
        AdsShowFullScreen();
    }

    /// <summary>
    /// Online, the "draw_forced" message is sent first. The game is resumed before GameResign. In
    /// two-player mode the side to move resigns, false for white and true otherwise; every other
    /// mode passes false.
    /// </summary>
    public void OnButtonResign()
    {
        if (SessionManager.GetGameMode() == SessionManager.GameMode.Online)
        {
            NetConnector.instance.TxMessage("draw_forced");
        }

        gamePause.gameObject.SetActive(false);
        checkersManager.ResumeGame();
        if (SessionManager.GetGameMode() == SessionManager.GameMode.TwoP)
        {
            if (checkersManager.active_side == SessionManager.WHITE)
                checkersManager.GameResign(false);
            else
                checkersManager.GameResign(true);
        }
        else
        {
            checkersManager.GameResign(false);
        }
    }

    /// <summary>
    /// Acts only online and only while the local player has made fewer than two offers. It shows
    /// the outgoing panel, sends "draw_request", counts the offer and pauses the game.
    /// </summary>
    public void OnButtonOfferDraw()
    {
        if (checkersManager.GetVisualsState() == false)
            return;

        if (SessionManager.GetGameMode() == SessionManager.GameMode.Online)
            if (SessionManager.GetDrawOfferCount(false) < 2)
            {
                gamePause_DrawRequest_out.gameObject.SetActive(true);
                gamePause.gameObject.SetActive(false);
                panel_game.gameObject.SetActive(false);
                NetConnector.instance.TxMessage("draw_request");
                SessionManager.AddDrawOffer(false);
                checkersManager.PauseGame();
                dragMauseOrbit.CamDemo(true);
            }
    }

    /// <summary>
    /// Closes the pause menu and resumes the game before GameDrawAgreement, the same order every
    /// draw path here uses.
    /// </summary>
    public void OnButtonDraw()
    {
        gamePause.gameObject.SetActive(false);
        checkersManager.ResumeGame();
        checkersManager.GameDrawAgreement();
    }

    /// <summary>
    /// Repeats are ignored while the incoming panel is already open or while GetVisualsState is
    /// false. After the opponent's second offer, later requests get an automatic "draw_rejected"
    /// instead of a panel.
    /// </summary>
    public void OnDrawRequestIncome()
    {
        if (checkersManager.GetVisualsState() == false || gamePause_DrawRequest_in.gameObject.activeSelf == true) return;

        gamePause_DrawRequest_out.gameObject.SetActive(false);
        gamePause_DrawRequest_in.gameObject.SetActive(false);
        gamePause_DrawRequest_reject.gameObject.SetActive(false);
        panelSettings.gameObject.SetActive(false);

        gamePause.gameObject.SetActive(false);
        SessionManager.AdsBannerShow(true);

        if (SessionManager.GetDrawOfferCount(true) < 2)
        {
            gamePause_DrawRequest_in.gameObject.SetActive(true);
            panel_game.gameObject.SetActive(false);
            SessionManager.AddDrawOffer(true);
            checkersManager.PauseGame();
            dragMauseOrbit.CamDemo(true);
        }
        else
        {
            NetConnector.instance.TxMessage("draw_rejected");
        }
    }

    /// <summary>
    /// A rejection shows the reject panel over the paused game; an acceptance resumes the game and
    /// ends it as a draw.
    /// </summary>
    public void OnDrawRequestAnswer(bool accepted)
    {
        gamePause_DrawRequest_out.gameObject.SetActive(false);

        if (accepted == false)
        {
            gamePause_DrawRequest_reject.gameObject.SetActive(true);
        }
        else
        {
            checkersManager.ResumeGame();
            checkersManager.GameDrawAgreement();
        }
    }

    public void OnButtonDrawAccept()
    {
        NetConnector.instance.TxMessage("draw_accepted");
        gamePause_DrawRequest_in.gameObject.SetActive(false);
        checkersManager.ResumeGame();
        checkersManager.GameDrawAgreement();
    }

    public void OnButtonDrawReject()
    {
        NetConnector.instance.TxMessage("draw_rejected");
        gamePause_DrawRequest_in.gameObject.SetActive(false);
        OnButtonResume();
    }

    public void OnButtonDrawCancel()
    {
        NetConnector.instance.TxMessage("draw_cancelled");

        gamePause_DrawRequest_out.gameObject.SetActive(false);
        OnButtonResume();
    }

    /// <summary>
    /// Closes the incoming offer only if it is still on screen.
    /// </summary>
    public void OnDrawCancell()
    {
        if (gamePause_DrawRequest_in.gameObject.activeInHierarchy)
        {
            OnButtonResume();
        }
    }

    /// <summary>
    /// Reports the outcome, swaps the game-over and game panels for the replay controls, starts the
    /// replay and then relays out the stats for the banner state.
    /// </summary>
    public void OnPGN_Replay()
    {
        SessionManager.OnGameDone(checkersManager.game_outcome);
        panel_gameOver.gameObject.SetActive(false);
        panel_game.gameObject.SetActive(false);
        pgn_Player.gameObject.SetActive(true);
        dragMauseOrbit.CamDemo(false);
        checkersManager.PGN_Replay_Start();
        AdsBannerUI(SessionManager.AdsBannerShow(false));
    }

    public void OnButtonMakeMove()
    {
        boardVisual.OnMakeMove();
    }

    public void ActivateMakeMoveBtn(bool enabled)
    {
        button_MakeMove[0].SetActive(enabled);
        button_MakeMove[1].SetActive(enabled);
    }

    /// <summary>
    /// Settings open in place of the pause menu, and OnButtonSettingsBack returns to it.
    /// OnButtonResume also closes settings.
    /// </summary>
    public void OnButtonSettings()
    {
        panelSettings.gameObject.SetActive(true);
        gamePause.SetActive(false);
        menuSettings.OnMenuOpened();
    }

    public void OnButtonSettingsBack()
    {
        menuSettings.OnMenuClosed();
        panelSettings.gameObject.SetActive(false);
        gamePause.SetActive(true);
    }

    public void OnButtonChatBox()
    {
        // Opening the chat box clears the new-message icons.
        chatBox.SetActive(!chatBox.activeInHierarchy);
        if (chatBox.activeInHierarchy)
        {
            foreach (GameObject go in chatbox_newMessageIcon)
            {
                go.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Replaces the game-over panel with the outgoing-request panel until an answer or a cancel
    /// arrives.
    /// </summary>
    public void OnButtonRematchOffer()
    {
        panel_gameOver.gameObject.SetActive(false);
        gamePause_RematchRequest_out.gameObject.SetActive(true);
        NetConnector.instance.TxMessage("rematch_request");
        SessionManager.SetLogScreen("rematch_request");
    }

    public void OnButtonRematchCancel()
    {
        NetConnector.instance.TxMessage("rematch_cancelled");

        gamePause_RematchRequest_reject.gameObject.SetActive(false);
        gamePause_RematchRequest_out.gameObject.SetActive(false);
        gamePause_RematchRequest_in.gameObject.SetActive(false);
        panel_gameOver.gameObject.SetActive(true);
        SessionManager.SetLogScreen("rematch_cancelled");
    }

    /// <summary>
    /// The opponent withdrew the rematch request, so the incoming panel closes and the game-over
    /// panel returns.
    /// </summary>
    public void OnRematchCancel()
    {
        gamePause_RematchRequest_in.gameObject.SetActive(false);
        panel_gameOver.gameObject.SetActive(true);
    }

    public void OnButtonRematchAccept()
    {
        NetConnector.instance.TxMessage("rematch_accepted");
        gamePause_RematchRequest_in.gameObject.SetActive(false);
        // Negating the side swaps colours for the rematch; for example, 1 becomes -1.
        // restart_pending then makes the ad wait reload this level.
        SessionManager.SetSide(-SessionManager.GetSide());
        restart_pending = true;
        SessionManager.SetLogScreen("rematch_accepted");
        OnButtonExit();
    }

    public void OnButtonRematchReject()
    {
        NetConnector.instance.TxMessage("rematch_rejected");
        gamePause_RematchRequest_in.gameObject.SetActive(false);
        panel_gameOver.gameObject.SetActive(true);
        // After rejecting, the game-over panel's rematch button is disabled.
        panel_gameOver.DisableRematchButton();
        SessionManager.SetLogScreen("rematch_rejected");
    }

    public void OnRematchRequestIncome()
    {
        gamePause_RematchRequest_in.gameObject.SetActive(true);
        panel_gameOver.gameObject.SetActive(false);
    }

    /// <summary>
    /// Answers are ignored once a restart is already pending, or when no outgoing request panel is
    /// open. An acceptance swaps sides and restarts the same way OnButtonRematchAccept does.
    /// </summary>
    public void OnRematchRequestAnswer(bool accepted)
    {
        if (restart_pending == true)
            return;

        if (gamePause_RematchRequest_out.gameObject.activeSelf == false)
            return;

        gamePause_RematchRequest_out.gameObject.SetActive(false);
        SessionManager.SetLogScreen("OnRematchRequestAnswer_" + accepted);
        if (accepted == false)
        {
            gamePause_RematchRequest_reject.gameObject.SetActive(true);
            panel_gameOver.DisableRematchButton();
        }
        else
        {
            SessionManager.SetSide(-SessionManager.GetSide());
            restart_pending = true;
            OnButtonExit();
        }
    }

    public UITextList chatbox_textList;
    public AudioClip sound_chatMessage;

    public void ChatBoxMessage(string message)
    {
        Debug.Log("ChatBoxMessage" + message);
        // Plays the sound through the AudioSource on this object, and lights the new-message icons
        // only while the chat box is closed.
        chatbox_textList.Add(message);

        GetComponent<AudioSource>().PlayOneShot(sound_chatMessage, 1.0F);
        if (chatBox.activeInHierarchy == false)
        {
            foreach (GameObject go in chatbox_newMessageIcon)
            {
                go.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Index 0 and 1 are the two sides. OnSwitchViewMode and SwitchOrient keep exactly one of the
    /// full-size and compact stats sets active.
    /// </summary>
    public GameObject[] element_PlayerStats;
    public UISprite[] flag;
    public UILabel[] info_playername;
    public GameObject[] element_PlayerStats_compact;
    public UISprite[] flag_compact;
    public UILabel[] info_playername_compact;
    public GameObject[] set_timer;
    public UILabel[] info_timer;
    public GameObject[] set_timer_compact;
    public UILabel[] info_timer_compact;
    /// <summary>
    /// Update uses these for its one-time screen log after 300 s.
    /// </summary>
    bool logSent = false;
    float tLog = 0;
}
