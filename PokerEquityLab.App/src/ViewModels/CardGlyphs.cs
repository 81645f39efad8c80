using PokerEquity.Core.Cards;

namespace PokerEquityLab.App.ViewModels;

/// <summary>Rank and suit text as a card face shows them.</summary>
public static class CardGlyphs
{
    /// <summary>The rank as printed on a card: "10" for a ten, otherwise its letter or digit.</summary>
    public static string RankText(Rank rank) => rank == Rank.Ten ? "10" : CardText.RankChar(rank).ToString();

    public static string SuitSymbol(Suit suit) => suit switch
    {
        Suit.Clubs => "♣",
        Suit.Diamonds => "♦",
        Suit.Hearts => "♥",
        _ => "♠",
    };
}
