/*
 * Converts between cards and their two-character text: a rank letter from 23456789TJQKA followed
 * by a suit letter from cdhs. Ranks map to positions in the rank string by their offset from
 * Rank.Two, and suits by their numeric value, so both enums must run contiguously in that order.
 * Parsing ignores letter case and surrounding whitespace. The Try methods return false where the
 * others throw FormatException.
 */
using System;
using System.Globalization;

namespace PokerEquity.Core.Cards;

public static class CardText
{
    private const string CompactRanks = "23456789TJQKA";
    private const string CompactSuits = "cdhs";

    public static char RankChar(Rank rank) => CompactRanks[(int)rank - (int)Rank.Two];

    public static char SuitChar(Suit suit) => CompactSuits[(int)suit];

    public static Rank ParseRank(char value)
    {
        if (!TryParseRank(value, out var rank))
        {
            throw new FormatException($"'{value}' is not a valid rank. Use one of {CompactRanks}.");
        }

        return rank;
    }

    public static bool TryParseRank(char value, out Rank rank)
    {
        var index = CompactRanks.IndexOf(char.ToUpperInvariant(value), StringComparison.Ordinal);
        if (index < 0)
        {
            rank = default;
            return false;
        }

        // Example: 't' upper-cases to 'T' at index 8, so the result is Rank.Two plus 8.
        rank = (Rank)(index + (int)Rank.Two);
        return true;
    }

    public static Suit ParseSuit(char value)
    {
        // Lower-casing lets 'S' and 's' both map to index 3.
        var index = CompactSuits.IndexOf(char.ToLowerInvariant(value), StringComparison.Ordinal);
        if (index < 0)
        {
            throw new FormatException($"'{value}' is not a valid suit. Use one of {CompactSuits}.");
        }

        return (Suit)index;
    }

    public static string Format(Card card) =>
        string.Create(CultureInfo.InvariantCulture, $"{RankChar(card.Rank)}{SuitChar(card.Suit)}");

    public static Card Parse(string text)
    {
        if (!TryParse(text, out var card))
        {
            throw new FormatException($"'{text}' is not a valid card. Expected two characters such as 'As' or 'Th'.");
        }

        return card;
    }

    public static bool TryParse(string? text, out Card card)
    {
        card = default;
        if (text is null)
        {
            return false;
        }

        // Trimming lets " As " parse, but a space between the two characters still fails the
        // length check.
        var span = text.AsSpan().Trim();
        if (span.Length != 2 || !TryParseRank(span[0], out var rank) || !TryParseSuit(span[1], out var suit))
        {
            return false;
        }

        card = Card.Create(rank, suit);
        return true;
    }

    private static bool TryParseSuit(char value, out Suit suit)
    {
        var index = CompactSuits.IndexOf(char.ToLowerInvariant(value), StringComparison.Ordinal);
        if (index < 0)
        {
            suit = default;
            return false;
        }

        suit = (Suit)index;
        return true;
    }
}
