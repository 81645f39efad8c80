/*
 * Represents an unordered pair of distinct cards in one canonical form, with the higher-Id card
 * always stored as First, so equality, hashing and ordering can all rest on a single integer Id.
 * Combos come from Create, from parsing two cards or four characters, or from AllCombos, which
 * lists every pair in the deck once. A default Combo holds two equal cards and reports IsValid
 * false. Create never produces one.
 */
using System;
using System.Collections.Generic;

namespace PokerEquity.Core.Cards;

public readonly struct Combo : IEquatable<Combo>, IComparable<Combo>
{
    private Combo(Card first, Card second)
    {
        First = first;
        Second = second;
    }

    public Card First { get; }

    public Card Second { get; }

    /// <summary>
    /// Cards with Ids 5 and 12, given in either order, yield First 12 and Second 5, so Id is 12 *
    /// Deck.Size + 5 and is unique to that pair.
    /// </summary>
    public int Id => First.Id * Deck.Size + Second.Id;

    public bool IsPair => First.Rank == Second.Rank;

    public bool IsSuited => First.Suit == Second.Suit;

    public ulong Mask => First.Mask | Second.Mask;

    public bool IsValid => First != Second;

    public static Combo Create(Card a, Card b)
    {
        if (a == b)
        {
            throw new ArgumentException("A combination requires two distinct cards.", nameof(b));
        }

        return a.Id <= b.Id ? new Combo(b, a) : new Combo(a, b);
    }

    public static Combo Parse(string first, string second) => Create(Card.Parse(first), Card.Parse(second));

    public static Combo Parse(string text)
    {
        if (!TryParse(text, out var combo))
        {
            throw new FormatException($"'{text}' is not a valid combination. Expected four characters such as 'AsKh'.");
        }

        return combo;
    }

    public static bool TryParse(string? text, out Combo combo)
    {
        combo = default;
        if (text is null)
        {
            return false;
        }

        var span = text.AsSpan().Trim();
        // Equal cards are rejected here so that Create below cannot throw. An inner space, as in
        // "As Kh", makes the length 5 and fails.
        if (span.Length != 4 ||
            !Card.TryParse(span[..2].ToString(), out var first) ||
            !Card.TryParse(span[2..].ToString(), out var second) ||
            first == second)
        {
            return false;
        }

        combo = Create(first, second);
        return true;
    }

    public static IReadOnlyList<Combo> AllCombos()
    {
        var combos = new List<Combo>(Deck.ComboCount);
        for (var first = 0; first < Deck.Size; first++)
        {
            for (var second = first + 1; second < Deck.Size; second++)
            {
                combos.Add(Create(Card.FromId(first), Card.FromId(second)));
            }
        }

        return combos;
    }

    public HandPattern ToPattern() => HandPattern.FromCombo(this);

    public override string ToString() => $"{First}{Second}";

    public bool Equals(Combo other) => First == other.First && Second == other.Second;

    public override bool Equals(object? obj) => obj is Combo combo && Equals(combo);

    public override int GetHashCode() => Id;

    public int CompareTo(Combo other) => Id.CompareTo(other.Id);

    public static bool operator ==(Combo left, Combo right) => left.Equals(right);

    public static bool operator !=(Combo left, Combo right) => !left.Equals(right);
}
