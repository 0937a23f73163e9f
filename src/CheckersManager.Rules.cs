/*
 * Holds a checkers position as a 33-slot array of signed piece values plus the side to move, and
 * works on it only through static functions. LegalMoves builds full move paths (origin, then each
 * landing square): it first runs the recursive capture search in Jumps from every piece of the
 * side to move, and only if that finds nothing does it add simple steps. ApplyMove replays such a
 * path on a copy, removing the pieces passed over and crowning men that reach the far row.
 * FindMove, IsCapture, MoveToString, ParseMove and the FEN pair convert between paths, text and
 * positions.
 */
using System;
using System.Collections.Generic;

// Checkers rules: pure logic, no engine types.
// Board: squares 1..32 (index 0 unused), square 1-4 is the top row (row 0), 29-32 the bottom row (row 7).
// Values: 0 empty, 1 white man, 2 white king, -1 black man, -2 black king. Side: 1 white, -1 black.
// rules 1: English checkers (black first), rules 2: Russian draughts (white first).
public partial class CheckersManager
{
    public class Position
    {
        public int[] sq = new int[33];
        public int side;

        public Position Clone()
        {
            Position c = new Position();
            Array.Copy(sq, c.sq, 33);
            c.side = side;
            return c;
        }
    }

    /// <summary>
    /// The four diagonals as row and column deltas; a man's forward row delta is -side, so white
    /// moves up toward row 0 and black moves down.
    /// </summary>
    static readonly int[] DirRow = { -1, -1, 1, 1 };
    static readonly int[] DirCol = { -1, 1, -1, 1 };

    public static int RowOf(int sq)
    {
        return (sq - 1) / 4;
    }

    public static int ColOf(int sq)
    {
        int row = RowOf(sq);
        // Dark squares are the odd columns of even rows and the even columns of odd rows; e.g.
        // square 1 is row 0, column 1 and square 22 is row 5, column 2.
        return 2 * ((sq - 1) % 4) + (row % 2 == 0 ? 1 : 0);
    }

    // 0 when off board or not a dark square
    public static int SquareAt(int row, int col)
    {
        if (row < 0 || row > 7 || col < 0 || col > 7) return 0;
        if ((row + col) % 2 == 0) return 0;
        // Inverse of RowOf and ColOf: row 5, column 2 gives 20 + 1 + 1 = 22.
        return row * 4 + col / 2 + 1;
    }

    static int Step(int sq, int dr, int dc)
    {
        return SquareAt(RowOf(sq) + dr, ColOf(sq) + dc);
    }

    // Row where a piece of this colour is crowned
    static int CrownRow(int side)
    {
        return side > 0 ? 0 : 7;
    }

    public static Position InitialPosition(int rules)
    {
        Position p = new Position();
        // Black men fill rows 0 to 2 and white men rows 5 to 7.
        for (int i = 1; i <= 12; i++) p.sq[i] = -1;
        for (int i = 21; i <= 32; i++) p.sq[i] = 1;
        p.side = rules == 2 ? 1 : -1;
        return p;
    }

    public static List<int[]> LegalMoves(Position p, int rules)
    {
        List<int[]> res = new List<int[]>();
        bool russian = rules == 2;
        int[] b = (int[])p.sq.Clone();
        bool[] taken = new bool[33];
        List<int> path = new List<int>();

        // Captures first (compulsory)
        for (int s = 1; s <= 32; s++)
        {
            int piece = b[s];
            if (piece * p.side <= 0) continue;
            b[s] = 0; // the mover's origin counts as empty
            path.Clear();
            path.Add(s);
            // With its origin emptied, a flying king can pass over or land on the square it
            // started from during a capture circuit.
            Jumps(b, taken, path, piece, russian, res);
            b[s] = piece;
        }
        // Any complete capture sequence counts, whatever its length; simple moves are built only
        // when no piece can capture.
        if (res.Count > 0) return res;

        // Simple moves
        for (int s = 1; s <= 32; s++)
        {
            int piece = b[s];
            if (piece * p.side <= 0) continue;
            bool king = Math.Abs(piece) == 2;
            for (int d = 0; d < 4; d++)
            {
                // Men step only forward: row delta -1 for white, +1 for black.
                if (!king && DirRow[d] != -p.side) continue;
                int t = Step(s, DirRow[d], DirCol[d]);
                while (t != 0 && b[t] == 0)
                {
                    res.Add(new int[] { s, t });
                    // Only a Russian king keeps sliding, adding one move per empty square until a
                    // piece or the edge stops it.
                    if (!(king && russian)) break;
                    t = Step(t, DirRow[d], DirCol[d]);
                }
            }
        }
        return res;
    }

    // Extends the capture path from its last square; adds complete sequences to res.
    // Returns true if at least one capture was possible from here.
    static bool Jumps(int[] b, bool[] taken, List<int> path, int piece, bool russian, List<int[]> res)
    {
        int cur = path[path.Count - 1];
        int side = Math.Sign(piece);
        bool king = Math.Abs(piece) == 2;
        bool flying = king && russian;
        bool any = false;
        for (int d = 0; d < 4; d++)
        {
            int dr = DirRow[d], dc = DirCol[d];
            // English men capture only forward; Russian men also capture backward, and kings
            // capture in all four directions.
            if (!russian && !king && dr != -side) continue;

            // Find the piece to jump
            int mid = Step(cur, dr, dc);
            // A flying king scans past empty squares to the first occupied one, the only piece it
            // can jump on this line.
            if (flying)
            {
                while (mid != 0 && b[mid] == 0) mid = Step(mid, dr, dc);
            }
            // Jumped pieces stay on b until the move ends, so a taken piece can't be jumped twice
            // and still blocks a flying king's scan.
            if (mid == 0 || taken[mid] || b[mid] * side >= 0) continue;

            // Collect the empty landing squares beyond it
            List<int> lands = new List<int>();
            // E.g. a white man on 22 with a black man on 18 and 15 empty: the up-right direction
            // finds mid 18 and land 15, and if nothing follows, {22, 15} is added.
            int land = Step(mid, dr, dc);
            while (land != 0 && b[land] == 0)
            {
                lands.Add(land);
                if (!flying) break;
                land = Step(land, dr, dc);
            }
            if (lands.Count == 0) continue;

            any = true;
            // Marked for this branch only and cleared after this direction, so the other branches
            // see the piece untaken.
            taken[mid] = true;
            bool cont = false;
            List<int> ends = new List<int>();
            foreach (int l in lands)
            {
                bool crown = !king && RowOf(l) == CrownRow(side);
                // A Russian man reaching the crown row mid-capture continues the search as a king
                // that can fly.
                int np = crown ? 2 * side : piece;
                path.Add(l);
                // English: crowning ends the move
                if ((crown && !russian) || !Jumps(b, taken, path, np, russian, res)) ends.Add(l);
                else cont = true;
                path.RemoveAt(path.Count - 1);
            }
            // A landing that lets the capture go on must be chosen over one that doesn't
            if (!cont)
            {
                foreach (int l in ends)
                {
                    path.Add(l);
                    // ToArray takes a snapshot, since the same path list keeps changing during the
                    // search.
                    res.Add(path.ToArray());
                    path.RemoveAt(path.Count - 1);
                }
            }
            taken[mid] = false;
        }
        return any;
    }

    public static Position ApplyMove(Position p, int[] path, int rules, List<int> captured, out bool crowned)
    {
        crowned = false;
        if (captured != null) captured.Clear();
        Position n = p.Clone();
        n.side = -p.side;
        // A null or one-square path only flips the side to move.
        if (path == null || path.Length < 2) return n;

        int piece = n.sq[path[0]];
        n.sq[path[0]] = 0;
        List<int> caps = new List<int>();
        int side = Math.Sign(piece);
        for (int i = 1; i < path.Length; i++)
        {
            int a = path[i - 1], t = path[i];
            int dRow = RowOf(t) - RowOf(a), dCol = ColOf(t) - ColOf(a);
            // Only diagonal legs are scanned; each occupied square strictly between the two ends
            // is captured and listed once.
            if (dRow != 0 && Math.Abs(dRow) == Math.Abs(dCol))
            {
                int dr = Math.Sign(dRow), dc = Math.Sign(dCol);
                for (int s = Step(a, dr, dc); s != t && s != 0; s = Step(s, dr, dc))
                {
                    if (n.sq[s] != 0 && !caps.Contains(s)) caps.Add(s);
                }
            }
            // Checked on every leg, so a man that touches the crown row mid-capture ends the move
            // as a king wherever it lands.
            if (Math.Abs(piece) == 1 && RowOf(t) == CrownRow(side))
            {
                piece = 2 * side;
                crowned = true;
            }
        }
        // Captured pieces are removed only after all legs, as in the search in Jumps.
        foreach (int c in caps) n.sq[c] = 0;
        n.sq[path[path.Length - 1]] = piece;
        if (captured != null) captured.AddRange(caps);
        return n;
    }

    public static int[] FindMove(Position p, int rules, int[] partialPath)
    {
        if (partialPath == null) return null;
        foreach (int[] m in LegalMoves(p, rules))
        {
            // Only an exact, complete path matches, so a prefix returns null; the array returned
            // is the one LegalMoves built.
            if (m.Length != partialPath.Length) continue;
            bool same = true;
            for (int i = 0; i < m.Length && same; i++) same = m[i] == partialPath[i];
            if (same) return m;
        }
        return null;
    }

    public static bool IsCapture(int[] path, Position p)
    {
        if (path == null || path.Length < 2) return false;
        // More than two squares can only be a multi-capture; for two squares the pieces in between
        // decide, so p must be the position before the move: 22 to 15 over an occupied 18 is a
        // capture, 22 to 18 is not.
        if (path.Length > 2) return true;
        int a = path[0], t = path[1];
        int dRow = RowOf(t) - RowOf(a), dCol = ColOf(t) - ColOf(a);
        if (dRow == 0 || Math.Abs(dRow) != Math.Abs(dCol)) return false;
        int dr = Math.Sign(dRow), dc = Math.Sign(dCol);
        for (int s = Step(a, dr, dc); s != t && s != 0; s = Step(s, dr, dc))
        {
            if (p.sq[s] != 0) return true;
        }
        return false;
    }

    public static string MoveToString(int[] path, bool capture)
    {
        if (path == null) return "";
        // {22, 15} gives "22x15" as a capture and "22-15" otherwise.
        return string.Join(capture ? "x" : "-", path);
    }

    public static int[] ParseMove(string s)
    {
        if (string.IsNullOrEmpty(s)) return null;
        // Any mix of '-', 'x' and 'X' separates squares; a single number or a part outside 1..32
        // gives null.
        string[] parts = s.Trim().Split('-', 'x', 'X');
        if (parts.Length < 2) return null;
        int[] path = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            int v;
            if (!int.TryParse(parts[i].Trim(), out v) || v < 1 || v > 32) return null;
            path[i] = v;
        }
        return path;
    }

    public static string ToFen(Position p)
    {
        // The initial English position gives "B:W21,22,…,32:B1,2,…,12"; kings carry a K prefix
        // such as K5.
        return (p.side < 0 ? "B" : "W") + ":W" + FenList(p, 1) + ":B" + FenList(p, -1);
    }

    static string FenList(Position p, int side)
    {
        List<string> items = new List<string>();
        for (int s = 1; s <= 32; s++)
        {
            if (p.sq[s] * side <= 0) continue;
            items.Add((Math.Abs(p.sq[s]) == 2 ? "K" : "") + s);
        }
        return string.Join(",", items);
    }

    public static Position FromFen(string fen)
    {
        if (string.IsNullOrEmpty(fen)) return null;
        // The first field gives the side to move; each later field is a colour letter followed by
        // comma-separated squares, in any letter case.
        string[] parts = fen.Trim().ToUpperInvariant().Split(':');
        if (parts.Length < 1) return null;
        Position p = new Position();
        if (parts[0].Trim() == "W") p.side = 1;
        else if (parts[0].Trim() == "B") p.side = -1;
        else return null;

        for (int i = 1; i < parts.Length; i++)
        {
            string part = parts[i].Trim();
            if (part.Length == 0) return null;
            int side = part[0] == 'W' ? 1 : part[0] == 'B' ? -1 : 0;
            if (side == 0) return null;
            foreach (string raw in part.Substring(1).Split(','))
            {
                string item = raw.Trim();
                // Empty items from stray commas are skipped, but an empty field or any bad square
                // number rejects the whole string.
                if (item.Length == 0) continue;
                int val = side;
                if (item[0] == 'K')
                {
                    val = 2 * side;
                    item = item.Substring(1);
                }
                int s;
                if (!int.TryParse(item, out s) || s < 1 || s > 32) return null;
                // Squares not listed stay empty; a square listed twice keeps the later value.
                p.sq[s] = val;
            }
        }
        return p;
    }

    public static int CountPieces(Position p, int side)
    {
        int n = 0;
        for (int s = 1; s <= 32; s++)
        {
            if (p.sq[s] * side > 0) n++;
        }
        return n;
    }
}
