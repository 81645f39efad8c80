namespace PokerEquity.Core.Evaluation;

/// <summary>Category of a five card poker hand.</summary>
public enum HandCategory
{
    /// <summary>
    /// Categories rise in strength, so a higher value always names a stronger hand category.
    /// </summary>
    HighCard = 0,
    Pair,
    TwoPair,
    ThreeOfAKind,
    Straight,
    Flush,
    FullHouse,
    FourOfAKind,
    StraightFlush,
}
