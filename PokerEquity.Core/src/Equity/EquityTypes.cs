using PokerEquity.Core.Cards;

namespace PokerEquity.Core.Equity;

/// <summary>
/// A player in an equity scenario – a name together with a hand range.
/// </summary>
public sealed record PlayerSpec(string Name, PokerRange Range)
{
    /// <summary>Both hole cards fixed, each given as a card string.</summary>
    public static PlayerSpec FromCards(string name, string first, string second) =>
        new(name, PokerRange.FromCards(first, second));

    /// <summary>An uninformed hand – any combination may be dealt.</summary>
    public static PlayerSpec Random(string name) => new(name, PokerRange.Random);
}

/// <summary>
/// Equity of a single player. Equity is win plus tie/2, so it is the expected share
/// of a showdown the player walks away with.
/// </summary>
public sealed record PlayerEquity(string Name, double Equity, double Win, double Tie, double Lose);

/// <summary>Equity outcome of a full scenario.</summary>
public sealed record EquityResult(
    IReadOnlyList<PlayerEquity> Players,
    long Samples,
    bool IsExact,
    TimeSpan Elapsed)
{
    /// <summary>
    /// Positional access in the order of the request's Players list, so index 0 is the first player
    /// given.
    /// </summary>
    public PlayerEquity this[int index] => Players[index];

    /// <summary>
    /// Equity is win plus half of ties, so for a full run this sums to about 1 across all players;
    /// rounding keeps it from being exactly 1.
    /// </summary>
    public double TotalEquity => Players.Sum(player => player.Equity);
}

/// <summary>
/// A scenario to calculate. Players is the ordered list of participants; Board holds
/// between zero and five cards, fixed in dealing order.
/// </summary>
public sealed record EquityRequest
{
    /// <summary>
    /// Required so a request can never be built without a player list, though Validate still
    /// rejects null or fewer than two.
    /// </summary>
    public required IReadOnlyList<PlayerSpec> Players { get; init; }

    /// <summary>Already known community cards, in the order they were dealt.</summary>
    public IReadOnlyList<Card> Board { get; init; } = [];

    public CalculationMode Mode { get; init; } = CalculationMode.Auto;

    /// <summary>Random runouts used in Monte Carlo.</summary>
    public int Iterations { get; init; } = 200_000;

    /// <summary>Fixed seed for a reproducible Monte Carlo run; null seeds from entropy.</summary>
    public int? Seed { get; init; }

    /// <summary>Exact enumeration is skipped when it would exceed this many runouts.</summary>
    public long MaxExactSamples { get; init; } = 20_000_000;

    /// <summary>Throws <see cref="ArgumentException"/> if the scenario is not calculable.</summary>
    public void Validate()
    {
        if (Players is null || Players.Count < 2)
        {
            throw new ArgumentException("A scenario requires at least two players.", nameof(Players));
        }

        // 23 players at two cards each plus a five-card board is 51 cards, the most that fits in a
        // 52-card deck.
        if (Players.Count > 23)
        {
            throw new ArgumentException(
                "A scenario supports at most 23 players.", nameof(Players));
        }

        int boardCount = Board.Count;
        // Only the dealt streets are allowed: empty, flop, turn or river; one or two board cards
        // are rejected.
        if (boardCount is not 0 and not 3 and not 4 and not 5)
        {
            throw new ArgumentException("The board must hold 0, 3, 4 or 5 cards.", nameof(Board));
        }

        if (Iterations < 1)
        {
            throw new ArgumentException("The number of iterations must be positive.", nameof(Iterations));
        }

        // Bitmask of every card already claimed, one bit per card id, so a duplicate shows up as
        // an overlapping bit.
        ulong used = 0;
        foreach (Card card in Board)
        {
            if ((used & card.Mask) != 0)
            {
                throw new ArgumentException($"The board contains {card} more than once.", nameof(Board));
            }

            used |= card.Mask;
        }

        foreach (PlayerSpec player in Players)
        {
            ArgumentNullException.ThrowIfNull(player);
            ArgumentNullException.ThrowIfNull(player.Range);

            if (player.Range.IsEmpty)
            {
                throw new ArgumentException(
                    $"The range of '{player.Name}' is empty.", nameof(Players));
            }

            // Only single-combo ranges claim cards here; a wider range can still dodge a conflict
            // when its hand is drawn, so it is not checked against the board.
            if (player.Range.ComboCount == 1)
            {
                Combo combo = player.Range.Combos[0].Combo;
                if ((used & combo.Mask) != 0)
                {
                    throw new ArgumentException(
                        $"'{player.Name}' holds {combo}, which is already used by the board or another player.",
                        nameof(Players));
                }

                used |= combo.Mask;
            }
        }

        // Each player takes two cards whether the range is fixed or not, so for example a flop
        // with 25 players would need 53 cards.
        if (used != 0 && boardCount + 2 * Players.Count > Card.Count)
        {
            throw new ArgumentException("The scenario uses more cards than a deck holds.", nameof(Players));
        }
    }

    /// <summary>True when the player's range is a single combo at full weight.</summary>
    public static bool TryGetSingleCombo(PlayerSpec player, out Combo combo)
    {
        // Out parameter is assigned first so every false return leaves it at the default combo.
        combo = default;
        if (player.Range.ComboCount != 1)
        {
            return false;
        }

        WeightedCombo entry = player.Range.Combos[0];
        // A single combo below full weight is not treated as fixed; the tolerance absorbs rounding
        // from weights built by arithmetic.
        if (Math.Abs(entry.Weight - 1.0) > 1e-9)
        {
            return false;
        }

        combo = entry.Combo;
        return true;
    }
}

/// <summary>
/// Draws hole cards for one player. Precomputing the cumulative weights makes every
/// draw a binary search instead of a linear scan over the range.
/// </summary>
internal sealed class RangeSelector
{
    private readonly WeightedCombo[] _combos;
    private readonly double[] _cumulative;
    private readonly double _total;

    internal RangeSelector(PokerRange range)
    {
        // Copies into private arrays so each draw indexes plain arrays rather than going through
        // the range.
        _combos = [.. range.Combos];
        _cumulative = [.. range.CumulativeWeights];
        _total = range.TotalWeight;
        ComboCount = _combos.Length;
    }

    internal ReadOnlySpan<WeightedCombo> Entries => _combos;

    internal int ComboCount { get; }

    internal bool TryGetSingleCombo(out Combo combo)
    {
        // Matches EquityRequest.TryGetSingleCombo but accepts any weight at or above 1 within
        // tolerance instead of checking both sides.
        if (_combos.Length == 1 && _combos[0].Weight >= 1.0 - 1e-9)
        {
            combo = _combos[0].Combo;
            return true;
        }

        combo = default;
        return false;
    }

    /// <summary>
    /// Draws one combo by weight; false when it shares a card with the used-cards mask, in which
    /// case the caller drops the whole deal rather than drawing this hand again.
    /// </summary>
    internal bool TrySelect(ulong usedMask, Random random, out Combo combo)
    {
        combo = _combos[PickIndex(random)].Combo;
        return (combo.Mask & usedMask) == 0;
    }

    private int PickIndex(Random random)
    {
        if (_combos.Length == 1)
        {
            return 0;
        }

        // Target in [0, total); the search finds the first cumulative weight at or above it. For
        // example, with cumulative weights 1, 3, 6 and a target of 2.5, it returns index 1.
        double target = random.NextDouble() * _total;
        int lower = 0;
        // Upper starts at the last index, so the result stays inside the array even when rounding
        // puts the target past the final cumulative value.
        int upper = _cumulative.Length - 1;
        while (lower < upper)
        {
            int middle = (lower + upper) >> 1;
            if (_cumulative[middle] < target)
            {
                lower = middle + 1;
            }
            else
            {
                upper = middle;
            }
        }

        return lower;
    }
}
