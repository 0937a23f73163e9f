/*
 * Tests the rule engine directly, with no scene. Positions are built from FEN strings, legal moves
 * are listed in notation and sorted, and ApplyMove and the FEN round trip are checked against
 * worked results. Most cases pass rules 1 and rules 2 on the same position to show where the two
 * rule sets differ.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// The rules' edges: English (1) and Russian (2) checkers on squares 1..32, white moving up.
/// </summary>
public class GameRulesTests
{
    /// <summary>
    /// Sorted as strings, so "10-14" comes before "9-13", and the expected lists are written in
    /// that order. The capture flag is worked out on the position before the move and chooses
    /// between "x" and "-".
    /// </summary>
    static List<string> Moves(string fen, int rules)
    {
        CheckersManager.Position p = CheckersManager.FromFen(fen);
        return CheckersManager.LegalMoves(p, rules).Select(m => CheckersManager.MoveToString(m, CheckersManager.IsCapture(m, p))).OrderBy(s => s).ToList();
    }

    [Fact]
    public void StartPositionsAndFirstMoves()
    {
        // The leading B means black is to move in the English start.
        Assert.Equal("B:W21,22,23,24,25,26,27,28,29,30,31,32:B1,2,3,4,5,6,7,8,9,10,11,12", CheckersManager.ToFen(CheckersManager.InitialPosition(1)));
        Assert.Equal(1, CheckersManager.InitialPosition(2).side);
        Assert.Equal(new[] { "10-14", "10-15", "11-15", "11-16", "12-16", "9-13", "9-14" }, Moves("B:W21,22,23,24,25,26,27,28,29,30,31,32:B1,2,3,4,5,6,7,8,9,10,11,12", 1));
    }

    [Fact]
    public void OnlyRussianMenCaptureBackward()
    {
        // The black man on 22 is behind white's man on 18. Under rules 1 the white man can only
        // step forward to 14 or 15. Under rules 2 it must jump back to 25.
        Assert.Equal(new[] { "18-14", "18-15" }, Moves("W:W18:B22", 1));
        Assert.Equal(new[] { "18x25" }, Moves("W:W18:B22", 2));
    }

    [Fact]
    public void CaptureIsCompulsoryAndGoesOnToTheEnd()
    {
        // 22 may not step aside while 30 can jump; the jump over 26 must go on over 18.
        Assert.Equal(new[] { "30x23x14" }, Moves("W:W22,30:B26,18,1", 1).Where(m => m.StartsWith("30")).ToList());
        Assert.All(Moves("W:W22,30:B26,18,1", 1), m => Assert.Contains("x", m));
    }

    [Fact]
    public void CrowningEndsAnEnglishCaptureButARussianManGoesOnAsKing()
    {
        // Under rules 1 the man reaching 2 is crowned and stops there. Under rules 2 it carries on
        // as a king, from 2 over 9 to 13.
        Assert.Equal(new[] { "11x2" }, Moves("W:W11:B7,9", 1));
        Assert.Equal(new[] { "11x2x13" }, Moves("W:W11:B7,9", 2));

        CheckersManager.Position p = CheckersManager.FromFen("W:W11:B7,9");
        List<int> captured = new List<int>();
        bool crowned;
        CheckersManager.Position n = CheckersManager.ApplyMove(p, new[] { 11, 2, 13 }, 2, captured, out crowned);
        Assert.True(crowned);
        // 2 marks a white king. The FEN that follows has black to move with no black pieces left.
        Assert.Equal(2, n.sq[13]);
        Assert.Equal(new[] { 7, 9 }, captured.OrderBy(x => x));
        Assert.Equal("B:WK13:B", CheckersManager.ToFen(n));
    }

    [Fact]
    public void KingsStepInEnglishAndFlyInRussian()
    {
        Assert.Equal(new[] { "29-25" }, Moves("W:WK29:B4", 1));
        // The lone king on 29 may fly along free diagonals, so it has several moves here instead
        // of English's single step.
        Assert.Equal(7, Moves("W:WK29:B1", 2).Count);
        // From afar, over 15, landing on any free square beyond it.
        Assert.Equal(new[] { "29x11", "29x4", "29x8" }, Moves("W:WK29:B15", 2));
    }

    [Fact]
    public void AFlyingKingMustLandWhereTheCaptureGoesOn()
    {
        // Over 15 it could land on 11, 8 or 4; only from 11 can it take 16 next, so it must land there.
        Assert.Equal(new[] { "29x11x20" }, Moves("W:WK29:B15,16", 2));
    }

    [Fact]
    public void NotationAndFenReadBack()
    {
        Assert.Equal(new[] { 15, 24, 31 }, CheckersManager.ParseMove("15x24x31"));
        Assert.Equal(new[] { 11, 15 }, CheckersManager.ParseMove(" 11-15 "));
        // 33 is beyond the 32 squares, so the move is rejected.
        Assert.Null(CheckersManager.ParseMove("11-33"));
        Assert.Null(CheckersManager.FromFen("X:W1:B2"));
        CheckersManager.Position p = CheckersManager.FromFen("B:WK4,21:BK29,12");
        Assert.Equal(-1, p.side);
        Assert.Equal(-2, p.sq[29]);
        // Men are listed before kings within a colour, so BK29,12 comes back as B12,K29.
        Assert.Equal("B:WK4,21:B12,K29", CheckersManager.ToFen(p));
        // Counts black's pieces of both kinds: the king on 29 and the man on 12.
        Assert.Equal(2, CheckersManager.CountPieces(p, -1));
    }
}
