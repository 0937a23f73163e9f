using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One game on the board: the position, whose turn it is, the moves of both sides (taps, the AI
/// cloud, the online opponent), the clocks' turn switch and the game's end. Sides: 1 white, -1
/// black. Clock and panel index 0 is the player at this screen (in TwoP white, "Player 1"), index 1
/// the other; GetActiveSide() is true while index 1 is to move.
/// Move numbers (QueSendMove, the answers) count the moves played so far: a request after move n
/// carries n, the answer to it is move n + 1; an online move n + 1 carries n + 1.
/// </summary>
public partial class CheckersManager : MonoBehaviour
{
    public enum GameCondition
    {
        W_DEFEATED, B_DEFEATED, W_TIMEOVER, B_TIMEOVER, DRAW_AGREEMENT, MOVES40, STALEMATE_W, STALEMATE_B,
        PLAYER_RESIGNED, OPPONENT_RESIGNED, PLAYER_DISCONNECTED, OPPONENT_DISCONNECTED
    }

    public PlayerTimeManager playerTimeManager;
    public PlayMenuManager playMenuManager;
    public DragMouseOrbit dragMouseOrbit;

    public int active_side = SessionManager.WHITE;
    public bool gameover;
    public bool game_paused;
    public bool terminate_user_interaction;
    public int game_outcome = -2;
    public GameCondition game_condition;
    public int moverec_redo_available;
    public string fen = string.Empty;

    // seconds between the moves of a replay
    public float replay_interval = 1f;

    // forty moves of each side with no capture and no man moved
    const int QUIET_PLIES_DRAW = 80;

    class MoveRecord
    {
        public int[] path;
        public string text;
        public float t0, t1;    // the clocks before the move
    }

    // the mode of the game played here (the session's mode turns PGN_replay during a replay)
    static SessionManager.GameMode mode_played = SessionManager.GameMode.TwoP;
    SessionManager.GameMode mode;
    int rules = 1;

    BoardVisual boardVisual;
    Position start_position;
    Position position;
    readonly List<MoveRecord> moverec = new List<MoveRecord>();
    int moverec_count;      // moves on the board; those past it can be redone
    float end_t0, end_t1;   // the clocks when undo first stepped back from the last move
    int quiet_plies;
    bool visuals_ready;

    bool loaded;
    float loaded_t0, loaded_t1;

    // AI cloud: the request waiting for its answer
    bool ai_pending;
    int ai_request_num;
    string ai_request_fen;

    bool replay_playing;
    int replay_index;
    float replay_timer;

    void Awake()
    {
        boardVisual = GetComponent<BoardVisual>();

        if (SessionManager.GetGameMode() == SessionManager.GameMode.PGN_replay)
            SessionManager.SetGameMode(mode_played);
        if (SessionManager.GetGameMode() == SessionManager.GameMode.Loaded)
            LoadSaved();

        mode = SessionManager.GetGameMode();
        mode_played = mode;
        rules = SessionManager.opt_checkers_rules == 2 ? 2 : 1;
        // Two players at one screen: "Player 1" plays white, the game-over panel's side 0.
        if (mode == SessionManager.GameMode.TwoP)
            SessionManager.SetSide(SessionManager.WHITE);
        if (position == null)
            position = InitialPosition(rules);
    }

    void Start()
    {
        NetConnector.instance.InitGameStart(this);
        SessionManager.OnGameStart();
        PlayManager.player1_side = SessionManager.GetSide();

        if (mode == SessionManager.GameMode.OneP)
        {
            SessionManager.p2_player_name = "AI";
            SessionManager.engine_serverSide_ok = true;
            NetConnector.instance.SetNetConnection(NetConnector.ConnectionType.AICLOUD);
        }
        if (mode == SessionManager.GameMode.Online)
            NetConnector.instance.SetNetConnection(NetConnector.ConnectionType.Online);

        start_position = position.Clone();
        fen = ToFen(position);
        active_side = position.side;
        boardVisual.Build(position);
        visuals_ready = true;

        playerTimeManager.OnGameStart();
        if (loaded)
            playerTimeManager.OverridePlayersTime(loaded_t0, loaded_t1, false, true);
        playMenuManager.InfoPlayerStatsSet();
        OnTurn();

        if (mode == SessionManager.GameMode.OneP && active_side != PlayManager.player1_side && !gameover)
            RequestAI();
    }

    void Update()
    {
        // The clocks stand while an offline game is paused and once the game is over.
        if (visuals_ready && ((game_paused && mode != SessionManager.GameMode.Online) || gameover))
        {
            playerTimeManager.timer_player_pausedTime[0] += Time.deltaTime;
            playerTimeManager.timer_player_pausedTime[1] += Time.deltaTime;
        }

        if (replay_playing && !game_paused && !boardVisual.piece_movement && !boardVisual.piece_animation_pending)
        {
            replay_timer += Time.deltaTime;
            if (replay_timer >= replay_interval)
            {
                replay_timer = 0;
                if (replay_index < moverec_count)
                {
                    PlayOnBoard(moverec[replay_index].path);
                    replay_index++;
                }
                else
                {
                    replay_playing = false;
                    playMenuManager.PgnPlayerIcons(false);
                }
            }
        }
    }

    //
    // QUERIES
    //

    /// <summary>
    /// True while the side at index 1 is to move: the opponent (AI, online) or, in TwoP, black.
    /// </summary>
    public bool GetActiveSide()
    {
        if (mode == SessionManager.GameMode.TwoP)
            return active_side != SessionManager.WHITE;
        return active_side != PlayManager.player1_side;
    }

    public bool GetVisualsState() { return visuals_ready; }

    public Position GetPosition() { return position; }

    public int GetRules() { return rules; }

    public string LastMoveText()
    {
        return moverec_count > 0 ? moverec[moverec_count - 1].text : string.Empty;
    }

    //
    // MOVES
    //

    /// <summary>
    /// A move entered at this screen (BoardVisual).
    /// </summary>
    public void PlayerMove(int[] path)
    {
        if (gameover || replay_playing || active_side != PlayManager.player1_side) return;
        int[] move = FindMove(position, rules, path);
        if (move == null) return;
        bool capture = IsCapture(move, position);
        MakeMove(move);

        if (mode == SessionManager.GameMode.Online)
            NetConnector.instance.QueSendMove(SessionManager.elo, MoveToString(move, capture), moverec_count, fen, move[0], capture ? "x" : "-");
        else if (mode == SessionManager.GameMode.OneP && !gameover)
            RequestAI();
    }

    void MakeMove(int[] path)
    {
        MoveRecord rec = new MoveRecord();
        rec.path = path;
        rec.text = MoveToString(path, IsCapture(path, position));
        rec.t0 = playerTimeManager.GetPlayerTime(0);
        rec.t1 = playerTimeManager.GetPlayerTime(1);
        if (moverec_count < moverec.Count)
            moverec.RemoveRange(moverec_count, moverec.Count - moverec_count);
        moverec.Add(rec);
        moverec_count++;
        moverec_redo_available = 0;

        PlayOnBoard(path);
        OnTurn();
        playerTimeManager.OnGameTurn();
        CheckGameEnd();
    }

    // Applies a move to the position and shows it.
    void PlayOnBoard(int[] path)
    {
        List<int> captured = new List<int>();
        bool crowned;
        bool quiet = !IsCapture(path, position) && System.Math.Abs(position.sq[path[0]]) == 2;
        position = ApplyMove(position, path, rules, captured, out crowned);
        quiet_plies = quiet ? quiet_plies + 1 : 0;
        fen = ToFen(position);
        active_side = position.side;
        boardVisual.PlayMove(path, captured, crowned);
    }

    void OnTurn()
    {
        active_side = position.side;
        if (mode == SessionManager.GameMode.TwoP)
            PlayManager.player1_side = active_side;
        playMenuManager.UpdateTurnInfo();
        playMenuManager.OnMoveMade();
    }

    void CheckGameEnd()
    {
        if (gameover) return;
        if (CountPieces(position, active_side) == 0 || LegalMoves(position, rules).Count == 0)
            EndGame(active_side == SessionManager.WHITE ? GameCondition.W_DEFEATED : GameCondition.B_DEFEATED);
        else if (quiet_plies >= QUIET_PLIES_DRAW)
            EndGame(GameCondition.MOVES40);
    }

    void EndGame(GameCondition cond)
    {
        SetGameConditions(cond);
        playMenuManager.OnGameOver(false);
    }

    //
    // AI CLOUD (1P)
    //

    void RequestAI()
    {
        ai_pending = true;
        ai_request_num = moverec_count;
        ai_request_fen = fen;
        MoveRecord last = moverec_count > 0 ? moverec[moverec_count - 1] : null;
        NetConnector.instance.QueSendMove(SessionManager.ai_elo, last != null ? last.text : string.Empty, moverec_count, fen,
            last != null ? last.path[0] : 0, last != null && last.text.Contains("x") ? "x" : "-");
    }

    void PlayAI(int[] move)
    {
        ai_pending = false;
        if (move == null)
        {
            List<int[]> moves = LegalMoves(position, rules);
            if (moves.Count == 0) return;
            move = moves[Random.Range(0, moves.Count)];
        }
        MakeMove(move);
    }

    bool AIAwaited(int move_num)
    {
        return ai_pending && !gameover && move_num == ai_request_num && moverec_count == ai_request_num && fen == ai_request_fen;
    }

    public void OnEngineOnlineAnswer(int move_num, string answer)
    {
        if (!AIAwaited(move_num)) return;
        int[] move = FindMove(position, rules, ParseMove(answer));
        if (move == null) Debug.Log("AI answer not legal here: " + answer + " " + fen);
        PlayAI(move);
    }

    /// <summary>
    /// No answer in time (called every frame from then on): the move is picked here, once.
    /// </summary>
    public void OnEngineRequestFail()
    {
        if (!AIAwaited(ai_request_num)) return;
        SessionManager.engine_serverSide_ok = false;
        PlayAI(null);
    }

    //
    // ONLINE
    //

    public void OnOnlineAnswer(string move, int move_num)
    {
        if (gameover || move_num != moverec_count + 1 || active_side == PlayManager.player1_side) return;
        int[] path = FindMove(position, rules, ParseMove(move));
        if (path == null)
        {
            Debug.Log("online move not legal here: " + move + " " + fen);
            return;
        }
        MakeMove(path);
    }

    public void OnOnlineError(bool self)
    {
        if (gameover) return;
        EndGame(self ? GameCondition.PLAYER_DISCONNECTED : GameCondition.OPPONENT_DISCONNECTED);
    }

    //
    // GAME END
    //

    /// <summary>
    /// 1 won, 0 drawn, -1 lost for the player at this screen (in TwoP white).
    /// </summary>
    public void GameOutcome()
    {
        int white = 0;
        switch (game_condition)
        {
            case GameCondition.W_DEFEATED:
            case GameCondition.W_TIMEOVER:
                white = -1;
                break;
            case GameCondition.B_DEFEATED:
            case GameCondition.B_TIMEOVER:
                white = 1;
                break;
            case GameCondition.PLAYER_RESIGNED:
            case GameCondition.PLAYER_DISCONNECTED:
                game_outcome = -1;
                return;
            case GameCondition.OPPONENT_RESIGNED:
            case GameCondition.OPPONENT_DISCONNECTED:
                game_outcome = 1;
                return;
        }
        game_outcome = white * SessionManager.GetSide();
    }

    public void SetGameConditions(GameCondition cond)
    {
        game_condition = cond;
        gameover = true;
        ai_pending = false;
        boardVisual.ClearSelection();
        playMenuManager.HideMoveMax();
    }

    public void GameResign(bool opponent)
    {
        if (gameover) return;
        EndGame(opponent ? GameCondition.OPPONENT_RESIGNED : GameCondition.PLAYER_RESIGNED);
    }

    public void GameDrawAgreement()
    {
        if (gameover) return;
        EndGame(GameCondition.DRAW_AGREEMENT);
    }

    public void PauseGame()
    {
        game_paused = true;
        if (replay_playing) playMenuManager.PgnPlayerIcons(false);
    }

    public void ResumeGame()
    {
        game_paused = false;
        if (replay_playing) playMenuManager.PgnPlayerIcons(true);
    }

    //
    // UNDO, REDO, REPLAY
    //

    /// <summary>
    /// Steps back one move; in 1P back to the player's previous turn.
    /// </summary>
    public void MoveUndo()
    {
        if (mode == SessionManager.GameMode.Online || replay_playing || moverec_count == 0) return;
        if (moverec_count == moverec.Count)
        {
            end_t0 = playerTimeManager.GetPlayerTime(0);
            end_t1 = playerTimeManager.GetPlayerTime(1);
        }
        int n = moverec_count;
        do n--; while (n > 0 && mode == SessionManager.GameMode.OneP && SideToMoveAt(n) != PlayManager.player1_side);
        GoToMove(n);
    }

    public void MoveRedo()
    {
        if (mode == SessionManager.GameMode.Online || replay_playing || moverec_count >= moverec.Count) return;
        int n = moverec_count;
        do n++; while (n < moverec.Count && mode == SessionManager.GameMode.OneP && SideToMoveAt(n) != PlayManager.player1_side);
        GoToMove(n);
    }

    int SideToMoveAt(int n)
    {
        return (n % 2 == 0) ? start_position.side : -start_position.side;
    }

    void GoToMove(int n)
    {
        position = start_position.Clone();
        quiet_plies = 0;
        for (int i = 0; i < n; i++)
        {
            bool quiet = !IsCapture(moverec[i].path, position) && System.Math.Abs(position.sq[moverec[i].path[0]]) == 2;
            bool crowned;
            position = ApplyMove(position, moverec[i].path, rules, null, out crowned);
            quiet_plies = quiet ? quiet_plies + 1 : 0;
        }
        moverec_count = n;
        moverec_redo_available = moverec.Count - n;
        fen = ToFen(position);
        gameover = false;
        game_outcome = -2;
        ai_pending = false;
        boardVisual.Build(position);

        if (n < moverec.Count)
            playerTimeManager.OverridePlayersTime(moverec[n].t0, moverec[n].t1, false, true);
        else
            playerTimeManager.OverridePlayersTime(end_t0, end_t1, false, true);
        OnTurn();
        CheckGameEnd();
        if (mode == SessionManager.GameMode.OneP && !gameover && active_side != PlayManager.player1_side)
            RequestAI();
    }

    /// <summary>
    /// Plays the game's moves again from its start, one each replay_interval.
    /// </summary>
    public void PGN_Replay_Start()
    {
        SessionManager.SetGameMode(SessionManager.GameMode.PGN_replay);
        position = start_position.Clone();
        fen = ToFen(position);
        active_side = position.side;
        boardVisual.Build(position);
        replay_index = 0;
        replay_timer = 0;
        replay_playing = true;
        game_paused = false;
        playMenuManager.PgnPlayerIcons(true);
    }

    //
    // SAVE, LOAD
    //

    public void SaveGame()
    {
        if (gameover || (mode != SessionManager.GameMode.OneP && mode != SessionManager.GameMode.TwoP)) return;
        PlayerPrefs.SetString("savegame_mode", mode == SessionManager.GameMode.OneP ? "OneP" : "TwoP");
        PlayerPrefs.SetString("savegame_fen", fen);
        PlayerPrefs.SetInt("savegame_side", SessionManager.GetSide());
        PlayerPrefs.SetInt("savegame_rules", rules);
        PlayerPrefs.SetInt("savegame_time_limit", SessionManager.opt_time_limit);
        PlayerPrefs.SetInt("savegame_time_movemax", SessionManager.GetTimeMoveMax());
        PlayerPrefs.SetFloat("savegame_time_0", playerTimeManager.GetPlayerTime(0));
        PlayerPrefs.SetFloat("savegame_time_1", playerTimeManager.GetPlayerTime(1));
        PlayerPrefs.Save();
    }

    // The saved game resumes once: its mode, options, position and clocks.
    void LoadSaved()
    {
        SessionManager.SetGameMode(PlayerPrefs.GetString("savegame_mode") == "OneP" ? SessionManager.GameMode.OneP : SessionManager.GameMode.TwoP);
        position = FromFen(PlayerPrefs.GetString("savegame_fen"));
        if (position != null)
        {
            loaded = true;
            SessionManager.SetSide(PlayerPrefs.GetInt("savegame_side", SessionManager.WHITE));
            SessionManager.opt_checkers_rules = PlayerPrefs.GetInt("savegame_rules", 1);
            SessionManager.SetTimer(PlayerPrefs.GetInt("savegame_time_limit"), PlayerPrefs.GetInt("savegame_time_movemax"));
            loaded_t0 = PlayerPrefs.GetFloat("savegame_time_0");
            loaded_t1 = PlayerPrefs.GetFloat("savegame_time_1");
        }
        PlayerPrefs.DeleteKey("savegame_mode");
        PlayerPrefs.Save();
    }
}
