namespace PokerEquity.Core.Cards;

/// <summary>Sizes of a standard 52-card deck.</summary>
public static class Deck
{
    /// <summary>Number of cards in a deck.</summary>
    public const int Size = Card.Count;

    /// <summary>Number of suits.</summary>
    public const int SuitCount = 4;

    /// <summary>Number of distinct two-card combos, 52 × 51 / 2.</summary>
    public const int ComboCount = Size * (Size - 1) / 2;
}
