/*
 * Holds a weighted set of combos built by merging input entries. Weights must be finite and
 * non-negative, zero weights and default combos are dropped, and repeated combos add their
 * weights. Entries are stored sorted by combo Id alongside running sums of their weights, whose
 * last value is TotalWeight. Normalize and WithoutBlocked produce new data without changing this
 * instance. ToString writes the range back as text tokens, grouping whole non-pair patterns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PokerEquity.Core.Cards;

public sealed class PokerRange
{
    /// <summary>
    /// The number of distinct two-card combos in the deck, n(n-1)/2. Random totals exactly this, so
    /// its PercentageOfDeck is 100.
    /// </summary>
    public const int FullDeckComboCount = Deck.Size * (Deck.Size - 1) / 2;

    private readonly WeightedCombo[] _combos;
    private readonly double[] _cumulativeWeights;

    public PokerRange(IEnumerable<WeightedCombo> combos)
    {
        ArgumentNullException.ThrowIfNull(combos);

        var accumulated = new Dictionary<Combo, double>();
        foreach (var entry in combos)
        {
            if (double.IsNaN(entry.Weight) || double.IsInfinity(entry.Weight) || entry.Weight < 0)
            {
                throw new ArgumentException($"Invalid weight {entry.Weight}.", nameof(combos));
            }

            if (entry.Weight == 0 || !entry.Combo.IsValid)
            {
                continue;
            }

            // A missing key leaves existing at 0. Example: AsKs at 0.5 and again at 0.25 merge
            // into one entry of 0.75.
            accumulated.TryGetValue(entry.Combo, out var existing);
            accumulated[entry.Combo] = existing + entry.Weight;
        }

        _combos = accumulated
            .OrderBy(static pair => pair.Key.Id)
            .Select(static pair => new WeightedCombo(pair.Key, pair.Value))
            .ToArray();

        _cumulativeWeights = new double[_combos.Length];
        TotalWeight = BuildCumulative(_combos, _cumulativeWeights);
    }

    private PokerRange(WeightedCombo[] combos, double[] cumulativeWeights, double totalWeight)
    {
        _combos = combos;
        _cumulativeWeights = cumulativeWeights;
        TotalWeight = totalWeight;
    }

    public static PokerRange Empty { get; } = new([]);

    public static PokerRange Random { get; } = new(
        Combo.AllCombos().Select(static combo => new WeightedCombo(combo, 1.0)));

    public IReadOnlyList<WeightedCombo> Combos => _combos;

    internal double[] CumulativeWeights => _cumulativeWeights;

    public int ComboCount => _combos.Length;

    public double TotalWeight { get; }

    public bool IsEmpty => _combos.Length == 0;

    /// <summary>
    /// Weights above 1 can push this past 100. A single combo at weight 1 gives 100 /
    /// FullDeckComboCount.
    /// </summary>
    public double PercentageOfDeck => TotalWeight / FullDeckComboCount * 100d;

    public static PokerRange Parse(string text) => RangeParser.Parse(text);

    public static PokerRange FromCombo(Combo combo) => new([new WeightedCombo(combo, 1.0)]);

    public static PokerRange FromPattern(HandPattern pattern) =>
        new(pattern.Combos().Select(static combo => new WeightedCombo(combo, 1.0)));

    public static PokerRange FromCards(string first, string second) => FromCombo(Combo.Parse(first, second));

    public double WeightOf(Combo combo)
    {
        foreach (var entry in _combos)
        {
            if (entry.Combo == combo)
            {
                return entry.Weight;
            }
        }

        return 0;
    }

    public PokerRange Normalize()
    {
        // Returning Empty here avoids dividing by a zero total.
        if (TotalWeight <= 0)
        {
            return Empty;
        }

        var normalized = new WeightedCombo[_combos.Length];
        for (var index = 0; index < _combos.Length; index++)
        {
            // Each weight becomes its share of the total, so the new weights sum to about 1. For
            // example, weights 3 and 1 become 0.75 and 0.25.
            normalized[index] = new WeightedCombo(_combos[index].Combo, _combos[index].Weight / TotalWeight);
        }

        var cumulative = new double[normalized.Length];
        var total = BuildCumulative(normalized, cumulative);
        return new PokerRange(normalized, cumulative, total);
    }

    public IReadOnlyList<WeightedCombo> WithoutBlocked(IEnumerable<Card> blockedCards)
    {
        // Blocked cards are OR-ed into one bit mask, so each combo needs only one AND to test for
        // an overlap.
        var blocked = 0UL;
        foreach (var card in blockedCards)
        {
            blocked |= card.Mask;
        }

        // The result is a filtered copy of the entries; this range and its running sums are
        // unchanged.
        return _combos.Where(entry => (entry.Combo.Mask & blocked) == 0).ToArray();
    }

    public override string ToString()
    {
        if (IsEmpty)
        {
            return string.Empty;
        }

        var tokens = new List<string>(_combos.Length);
        var emittedPatterns = new HashSet<HandPattern>();
        var weights = _combos.ToDictionary(static entry => entry.Combo, static entry => entry.Weight);
        foreach (var entry in _combos)
        {
            var pattern = entry.Combo.ToPattern();
            // A non-pair pattern is written once by name when every one of its combos is in the
            // range at the same weight; pairs and partial patterns are written per combo, so the
            // text parses back to the same combos.
            var whole = !pattern.IsPair
                && pattern.Combos().All(combo => weights.GetValueOrDefault(combo) == entry.Weight);
            if (whole && !emittedPatterns.Add(pattern))
            {
                continue;
            }

            var text = whole ? pattern.ToString() : entry.Combo.ToString();
            // The parser reads a weight above 1 as a percentage, so a summed weight above 1 is
            // written as the token repeated at full weight, once for each whole unit, then the rest.
            var weight = entry.Weight;
            // Example: weight 2.5 adds two bare tokens and leaves 0.5, written with a ":0.5"
            // suffix. Weight 2 leaves exactly 1 and adds a bare second token. The tolerance
            // absorbs rounding in the subtraction.
            for (; weight - 1.0 > 0.000000001; weight--)
            {
                tokens.Add(text);
            }

            if (Math.Abs(weight - 1.0) > 0.000000001)
            {
                // Invariant culture keeps the decimal point a '.', whatever the current culture, and
                // the round-trip format keeps tiny weights from printing as 0.
                text = string.Create(CultureInfo.InvariantCulture, $"{text}:{weight:R}");
            }

            tokens.Add(text);
        }

        return string.Join(", ", tokens);
    }

    /// <summary>
    /// Fills cumulative with prefix sums in stored order and returns the final sum, which is 0 when
    /// there are no entries. Cumulative must be at least as long as combos.
    /// </summary>
    private static double BuildCumulative(WeightedCombo[] combos, double[] cumulative)
    {
        var total = 0d;
        for (var index = 0; index < combos.Length; index++)
        {
            total += combos[index].Weight;
            cumulative[index] = total;
        }

        return total;
    }
}
