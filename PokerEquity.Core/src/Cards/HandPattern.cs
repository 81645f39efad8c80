/*
 * Describes a starting-hand class (a pair, or two ranks either suited or offsuit) and places it on
 * a 13 by 13 grid where the ace is row and column 0. Pairs sit on the diagonal. Suited hands sit
 * above it with the higher rank as row, and offsuit hands sit below it with the higher rank as
 * column. FromMatrixIndex inverts MatrixIndex, and Combos expands a pattern into its concrete card
 * pairs.
 */
using System;
using System.Collections.Generic;

namespace PokerEquity.Core.Cards;

public readonly record struct HandPattern
{
    public const int MatrixSide = 13;
    public const int MatrixCellCount = MatrixSide * MatrixSide;

    private HandPattern(Rank high, Rank low, bool suited)
    {
        High = high;
        Low = low;
        IsSuited = suited;
    }

    public Rank High { get; }

    public Rank Low { get; }

    public bool IsPair => High == Low;

    public bool IsSuited { get; }

    public bool IsOffsuit => !IsPair && !IsSuited;

    public int MatrixIndex
    {
        get
        {
            if (IsPair)
            {
                var index = RankToMatrixIndex(High);
                return index * MatrixSide + index;
            }

            var row = RankToMatrixIndex(High);
            var column = RankToMatrixIndex(Low);
            // Example: AKs puts Ace at row 0 and King at column 1, giving index 1. AKo swaps them,
            // giving 1 * 13 + 0 = 13.
            return IsSuited ? row * MatrixSide + column : column * MatrixSide + row;
        }
    }

    /// <summary>
    /// A pair has four suits choose two, a suited hand one combo per suit, and an offsuit hand four
    /// times three mixed suits.
    /// </summary>
    public int ComboCount => IsPair ? 6 : IsSuited ? 4 : 12;

    public static HandPattern Create(Rank first, Rank second, bool suited)
    {
        var (high, low) = first >= second ? (first, second) : (second, first);
        // Pairs are never flagged suited, so Create and Pair give the same value for a pair.
        return new HandPattern(high, low, suited && high != low);
    }

    /// <summary>
    /// Like Create, this leaves IsSuited false.
    /// </summary>
    public static HandPattern Pair(Rank rank) => new(rank, rank, false);

    public static HandPattern FromCombo(Combo combo) =>
        Create(combo.First.Rank, combo.Second.Rank, combo.IsSuited);

    public static HandPattern FromMatrixIndex(int matrixIndex)
    {
        if (matrixIndex is < 0 or >= MatrixCellCount)
        {
            throw new ArgumentOutOfRangeException(nameof(matrixIndex), matrixIndex, "Matrix index must be in the range 0..168.");
        }

        var row = matrixIndex / MatrixSide;
        var column = matrixIndex % MatrixSide;
        var firstRank = MatrixIndexToRank(row);
        var secondRank = MatrixIndexToRank(column);
        if (row == column)
        {
            return Pair(firstRank);
        }

        // Index 13 gives row 1 (King) and column 0 (Ace). Row above column means offsuit, so
        // Create receives Ace as high and King as low.
        return row < column
            ? Create(firstRank, secondRank, true)
            : Create(secondRank, firstRank, false);
    }

    public override string ToString()
    {
        if (IsPair)
        {
            var rank = CardText.RankChar(High);
            return $"{rank}{rank}";
        }

        return string.Create(3, (High, Low, IsSuited), static (span, state) =>
        {
            span[0] = CardText.RankChar(state.High);
            span[1] = CardText.RankChar(state.Low);
            span[2] = state.IsSuited ? 's' : 'o';
        });
    }

    public IEnumerable<Combo> Combos()
    {
        if (IsPair)
        {
            for (var first = 0; first < Deck.SuitCount; first++)
            {
                for (var second = first + 1; second < Deck.SuitCount; second++)
                {
                    yield return Combo.Create(Card.Create(High, (Suit)first), Card.Create(Low, (Suit)second));
                }
            }

            yield break;
        }

        for (var high = 0; high < Deck.SuitCount; high++)
        {
            for (var low = 0; low < Deck.SuitCount; low++)
            {
                // Keeps equal suits only for a suited pattern and unequal suits only for an
                // offsuit one, so 4 or 12 of the 16 suit pairs survive.
                if (IsSuited != (high == low))
                {
                    continue;
                }

                yield return Combo.Create(Card.Create(High, (Suit)high), Card.Create(Low, (Suit)low));
            }
        }
    }

    /// <summary>
    /// Ace maps to 0 and each lower rank one further, which relies on ranks being consecutive.
    /// </summary>
    private static int RankToMatrixIndex(Rank rank) => (int)Rank.Ace - (int)rank;

    private static Rank MatrixIndexToRank(int index) => (Rank)((int)Rank.Ace - index);
}
