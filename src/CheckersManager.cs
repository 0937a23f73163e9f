using UnityEngine;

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

    public int active_side = 1;
    public bool gameover;
    public bool game_paused;
    public bool terminate_user_interaction;
    public int game_outcome = -2;
    public GameCondition game_condition;
    public int moverec_redo_available;
    public string fen = string.Empty;

    public bool GetActiveSide() { return false; }
    public bool GetVisualsState() { return false; }
    public void GameOutcome() { }
    public void SetGameConditions(GameCondition cond) { }
    public void PauseGame() { }
    public void ResumeGame() { }
    public void GameResign(bool opponent) { }
    public void GameDrawAgreement() { }
    public void MoveUndo() { }
    public void MoveRedo() { }
    public void SaveGame() { }
    public void PGN_Replay_Start() { }
    public void OnOnlineAnswer(string move, int move_num) { }
    public void OnOnlineError(bool self) { }
    public void OnEngineOnlineAnswer(int move_num, string answer) { }
    public void OnEngineRequestFail() { }
}
