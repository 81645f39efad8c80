/*
 * Builds a hero-versus-random-opponents equity request and runs it in Monte Carlo mode, and names
 * a hand's best holding by copying hole cards and board into a stack buffer for the evaluator.
 */
using PokerEquity.Core.Cards;
using PokerEquity.Core.Evaluation;

namespace PokerEquity.Core.Equity;

/// <summary>Single-hand equity and description helpers for a known hand.</summary>
public static class HandStrength
{
    /// <summary>Equity of one hand against random opponents over the given board.</summary>
    public static EquityResult VsRandom(
        Combo hand,
        IReadOnlyList<Card> board,
        int opponents = 1,
        int iterations = 200_000,
        int? seed = null)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(opponents, 1);

        // The hero is the first player, so the hero's equity is at index 0 of the result.
        var players = new List<PlayerSpec>(opponents + 1) { new("Hero", PokerRange.FromCombo(hand)) };
        for (int index = 0; index < opponents; index++)
        {
            players.Add(new PlayerSpec($"Random {index + 1}", PokerRange.Random));
        }

        return EquityCalculator.Calculate(new EquityRequest
        {
            Players = players,
            Board = board,
            Mode = CalculationMode.MonteCarlo,
            Iterations = iterations,
            Seed = seed,
        });
    }

    /// <summary>Best five-card description for a hand on a given board.</summary>
    public static string Describe(Combo hand, IReadOnlyList<Card> board)
    {
        // Before the flop there is no five-card hand to evaluate, so only the hole-card notation
        // is returned.
        if (board.Count < 3)
        {
            return hand.ToString();
        }

        Span<Card> cards = stackalloc Card[7];
        cards[0] = hand.First;
        cards[1] = hand.Second;
        for (int index = 0; index < board.Count && index + 2 < cards.Length; index++)
        {
            cards[index + 2] = board[index];
        }

        // With a flop of three cards the count is 5. Board cards past the fifth are never copied
        // or evaluated.
        int count = 2 + Math.Min(board.Count, 5);
        return HandDescription.Describe(HandEvaluator.Evaluate(cards[..count]));
    }
}
