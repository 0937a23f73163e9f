using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board on screen (on "_System", beside CheckersManager and GameInit): a PieceObject for
/// each piece, a "touch_plane" object named by its number for each dark square, the taps that
/// enter a move and the pieces' moves, captures and crowning.
/// </summary>
public class BoardVisual : MonoBehaviour
{
    public PlayMenuManager playMenuManager;
    public GameObject pfb_fx_smokePuffs;
    public bool piece_movement;
    public bool piece_animation_pending;

    // seconds a piece takes for one step of its path at the slowest and the fastest speed
    public float step_time_slow = 0.35f;
    public float step_time_fast = 0.08f;

    class MoveFx
    {
        public int[] path;
        public List<int> captured;
        public bool crowned;
    }

    CheckersManager checkersManager;
    GameInit gameInit;
    Transform squares_root;
    Transform pieces_root;
    readonly PieceObject[] pieces = new PieceObject[33];

    // the squares entered so far; a completed move waits in move_ready when moves are checked
    readonly List<int> selection = new List<int>();
    int[] move_ready;

    readonly Queue<MoveFx> queue = new Queue<MoveFx>();
    MoveFx current;
    PieceObject moving;
    int leg;
    float leg_t;
    readonly List<PieceObject> vanishing = new List<PieceObject>();
    PieceObject crowning;
    int crowning_frame;
    bool crown_animating;

    void Awake()
    {
        checkersManager = GetComponent<CheckersManager>();
        gameInit = GetComponent<GameInit>();
    }

    /// <summary>
    /// Places the pieces of a position (the squares once).
    /// </summary>
    public void Build(CheckersManager.Position p)
    {
        if (squares_root == null)
        {
            squares_root = new GameObject("squares").transform;
            squares_root.SetParent(transform);
            for (int s = 1; s <= 32; s++)
            {
                GameObject g = new GameObject(s.ToString());
                g.tag = "touch_plane";
                g.AddComponent<BoxCollider>();
                g.transform.SetParent(squares_root);
                g.transform.position = SquarePos(s);
            }
            pieces_root = new GameObject("pieces").transform;
            pieces_root.SetParent(transform);
        }

        for (int s = 1; s <= 32; s++)
        {
            if (pieces[s] != null) Destroy(pieces[s].gameObject);
            pieces[s] = p.sq[s] != 0 ? MakePiece(s, p.sq[s]) : null;
        }
        foreach (PieceObject v in vanishing) if (v != null) Destroy(v.gameObject);
        vanishing.Clear();
        if (moving != null) Destroy(moving.gameObject);
        moving = null;
        current = null;
        crowning = null;
        crown_animating = false;
        queue.Clear();
        piece_movement = false;
        piece_animation_pending = false;
        ClearSelection();
    }

    Vector3 SquarePos(int s)
    {
        Vector3 a1 = gameInit.board_marker_a1.position;
        Vector3 up = (gameInit.board_marker_a8.position - a1) / 7f;
        if (up.magnitude < 0.0001f) up = Vector3.forward;
        Vector3 right = new Vector3(up.z, 0f, -up.x);
        return a1 + up * (7 - CheckersManager.RowOf(s)) + right * CheckersManager.ColOf(s);
    }

    PieceObject MakePiece(int s, int value)
    {
        GameObject[] set = System.Math.Abs(value) == 2 ? gameInit.piece_King : gameInit.piece_Man;
        GameObject g = (GameObject)Instantiate(set[Mathf.Clamp(SessionManager.style_pieces, 0, set.Length - 1)]);
        g.transform.SetParent(pieces_root);
        g.transform.position = SquarePos(s);
        g.SetActive(true);
        PieceObject piece = g.GetComponent<PieceObject>();
        piece.side = value > 0 ? 1 : -1;
        piece.type = System.Math.Abs(value) == 2 ? "king" : "man";
        ShowPiece(piece);
        return piece;
    }

    void ShowPiece(PieceObject piece)
    {
        piece.IconMode(SessionManager.pref_cam_3dMode == 1, piece.side);
        if (SessionManager.pref_cam_3dMode != 1) piece.IconTurn(playMenuManager.dragMauseOrbit.viewside_current);
    }

    /// <summary>
    /// The pieces follow the view mode and the side the board is seen from.
    /// </summary>
    public void RefreshPieces()
    {
        foreach (PieceObject piece in pieces) if (piece != null) ShowPiece(piece);
    }

    public void OnSwitchOrient()
    {
        RefreshPieces();
    }

    //
    // INPUT
    //

    public int[] GetSelection() { return selection.ToArray(); }

    public void ClearSelection()
    {
        selection.Clear();
        if (move_ready != null) playMenuManager.ActivateMakeMoveBtn(false);
        move_ready = null;
    }

    /// <summary>
    /// A tap on a square: first a piece of the side to move that can move, then the landing
    /// squares one by one. Taps that fit no legal move change nothing.
    /// </summary>
    public void ChangeSelected(int square)
    {
        if (checkersManager.gameover || piece_movement || piece_animation_pending || checkersManager.active_side != PlayManager.player1_side)
            return;

        CheckersManager.Position p = checkersManager.GetPosition();
        List<int[]> moves = CheckersManager.LegalMoves(p, checkersManager.GetRules());
        bool movable = p.sq[square] * p.side > 0 && moves.Exists(m => m[0] == square);

        if (selection.Count == 0 || ((selection.Count == 1 || move_ready != null) && movable))
        {
            if (!movable) return;
            bool again = selection.Count == 1 && selection[0] == square && move_ready == null;
            ClearSelection();
            if (!again) selection.Add(square);
            return;
        }
        if (move_ready != null) return;

        List<int> entered = new List<int>(selection);
        entered.Add(square);
        bool prefix = false;
        int[] full = null;
        foreach (int[] m in moves)
        {
            if (m.Length < entered.Count) continue;
            bool same = true;
            for (int i = 0; i < entered.Count && same; i++) same = m[i] == entered[i];
            if (!same) continue;
            prefix = true;
            if (m.Length == entered.Count) full = m;
        }
        if (!prefix)
        {
            // A tap back on the piece drops a capture entered in part.
            if (square == selection[0]) ClearSelection();
            return;
        }
        selection.Add(square);
        if (full == null) return;

        if (SessionManager.pref_checkMoves == 1)
        {
            move_ready = full;
            playMenuManager.ActivateMakeMoveBtn(true);
            return;
        }
        selection.Clear();
        checkersManager.PlayerMove(full);
    }

    public void OnMakeMove()
    {
        if (move_ready == null) return;
        int[] move = move_ready;
        ClearSelection();
        checkersManager.PlayerMove(move);
    }

    //
    // ANIMATION
    //

    /// <summary>
    /// Shows a move once the moves before it are shown.
    /// </summary>
    public void PlayMove(int[] path, List<int> captured, bool crowned)
    {
        MoveFx fx = new MoveFx();
        fx.path = path;
        fx.captured = new List<int>(captured);
        fx.crowned = crowned;
        queue.Enqueue(fx);
        piece_movement = true;
    }

    void Update()
    {
        if (crowning != null && Time.frameCount > crowning_frame)
        {
            // The new king's Start has run by now (Animate needs it).
            crowning.Animate(1);
            crowning = null;
            crown_animating = true;
        }

        if (current == null && !piece_animation_pending && queue.Count > 0)
        {
            current = queue.Dequeue();
            moving = pieces[current.path[0]];
            pieces[current.path[0]] = null;
            leg = 0;
            leg_t = 0;
        }

        if (current != null)
        {
            leg_t += Time.deltaTime / Mathf.Lerp(step_time_slow, step_time_fast, SessionManager.pref_pieces_speed);
            if (moving != null)
                moving.transform.position = Vector3.Lerp(SquarePos(current.path[leg]), SquarePos(current.path[leg + 1]), leg_t);
            if (leg_t >= 1f)
            {
                leg++;
                leg_t = 0;
                if (leg >= current.path.Length - 1) FinishMove();
            }
        }

        piece_movement = current != null || queue.Count > 0;
        piece_animation_pending = vanishing.Count > 0 || crowning != null || crown_animating;
    }

    void FinishMove()
    {
        int to = current.path[current.path.Length - 1];
        foreach (int c in current.captured)
        {
            if (pieces[c] == null) continue;
            vanishing.Add(pieces[c]);
            pieces[c].Animate(0);
            pieces[c] = null;
        }
        if (current.crowned && moving != null)
        {
            PieceObject king = MakePiece(to, 2 * moving.side);
            king.mesh.localScale = Vector3.zero;
            Destroy(moving.gameObject);
            pieces[to] = king;
            crowning = king;
            crowning_frame = Time.frameCount;
        }
        else
        {
            pieces[to] = moving;
        }
        moving = null;
        current = null;
    }

    /// <summary>
    /// A piece's scale animation ended: captured pieces (target 0) go, a crowned king (1) stands.
    /// </summary>
    public void OnPieceObjectDone(float target)
    {
        if (target > 0)
        {
            crown_animating = false;
            return;
        }
        foreach (PieceObject v in vanishing.ToArray())
        {
            if (v != null && v.mesh.localScale != Vector3.zero) continue;
            if (v != null) Destroy(v.gameObject);
            vanishing.Remove(v);
        }
    }
}
