using System.Numerics;

namespace PokerEquity.Core.Cards;

/// <summary>The rank of a card, aces are high.</summary>
public enum Rank
{
    /// <summary>
    /// Values run from 2 to 14, so rank arithmetic and the range checks in RangeParser can use the
    /// face value directly.
    /// </summary>
    Two = 2,
    Three = 3,
    Four = 4,
    Five = 5,
    Six = 6,
    Seven = 7,
    Eight = 8,
    Nine = 9,
    Ten = 10,
    Jack = 11,
    Queen = 12,
    King = 13,
    Ace = 14,
}

/// <summary>The suit of a card.</summary>
public enum Suit
{
    Clubs = 0,
    Diamonds = 1,
    Hearts = 2,
    Spades = 3,
}
