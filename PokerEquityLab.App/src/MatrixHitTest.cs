/*
 * Maps a pointer position on a canvas, split into Side by Side equal cells, to a row-major cell
 * index.
 */
using System;
using PokerEquity.Core.Cards;

namespace PokerEquityLab.App;

public static class MatrixHitTest
{
    public const int Side = HandPattern.MatrixSide;

    /// <summary>Row-major cell index for a point; −1 if off-canvas or unusable size.</summary>
    public static int GetCellIndex(double x, double y, double width, double height)
    {
        if (width <= 0 || height <= 0) return -1;

        int c = (int)Math.Floor(x / (width / Side));
        int r = (int)Math.Floor(y / (height / Side));
        // Negative coordinates floor below zero, and a point exactly on the right or bottom edge
        // gives Side, so both return −1.
        if (c < 0 || c >= Side || r < 0 || r >= Side) return -1;

        return r * Side + c;
    }
}
