/*
 * Turns a left mouse click on the board into a square selection. It acts only when the local
 * player's side is to move, the last move is confirmed by the network connector, and the game is
 * not paused, replaying, animating or over. Update checks these conditions each frame, and
 * TouchUpd raycasts to a "touch_plane" object whose name is the square number.
 */
using UnityEngine;

public class TouchManager : MonoBehaviour {

	public BoardVisual boardVisual;
    public CheckersManager checkersManager;

    float touchTimePassed;
    int touchSquarePrevious = -1;
    float touchMaxInterval = 0.6f;

	void Start () {

	}
	
	void Update ()
    {
        Debug.Log((checkersManager.active_side) + " " + PlayManager.player1_side );
        // The timer advances every frame, even when a check below returns early, so the
        // double-click interval measures real time between clicks.
        touchTimePassed += Time.deltaTime;

        if (!NetConnector.instance.IsMoveConfirmed())
            return;

        if (!Input.GetMouseButtonDown(0))
            return;

        if (checkersManager.game_paused ||
            SessionManager.GetGameMode() == SessionManager.GameMode.PGN_replay ||
            SessionManager.GetGameMode() == SessionManager.GameMode.UNDEFINED)
            return;

        if (boardVisual.piece_movement ||
            boardVisual.piece_animation_pending ||
            checkersManager.active_side != PlayManager.player1_side)
            return;

        if (checkersManager.gameover ||
            checkersManager.terminate_user_interaction)
            return;

        TouchUpd();
    }

    void TouchUpd()
    {
        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000f))
        {
            if (hit.transform.tag == "touch_plane")
            {
                int touchSquareClick_int = -1;

                int.TryParse(hit.transform.name, out touchSquareClick_int);

                if (touchSquareClick_int != -1)
                {
                    // With double-click on and move checking off, a square is selected only when
                    // it is clicked twice within touchMaxInterval. For example, clicks on square
                    // 12 at 0.0 s and 0.4 s select it, but clicks at 0.0 s and 0.7 s do not.
                    if (SessionManager.pref_doubleCklick == 1 && SessionManager.pref_checkMoves != 1)
                    {
                        if (touchTimePassed < touchMaxInterval && touchSquarePrevious == touchSquareClick_int)
                        {
                            boardVisual.ChangeSelected(touchSquareClick_int);       // final selection
                        }

                        // Every click restarts the interval and records its square, so each click
                        // is compared only with the one just before it.
                        touchTimePassed = 0;
                        touchSquarePrevious = touchSquareClick_int;
                    }
                    else
                    {
                        boardVisual.ChangeSelected(touchSquareClick_int);       // final selection
                    }
                }
            }
        }
    }
}
