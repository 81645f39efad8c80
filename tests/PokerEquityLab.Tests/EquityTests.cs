/*
 * Runs EquityCalculator on two-player requests. It checks exact enumeration counts, seeded Monte
 * Carlo agreement, the Auto threshold, how ties split equity, and the errors for bad requests.
 * Request fixes Seed at 1 so sampled results repeat, and it reuses EvaluationTests.Cards to read
 * the board.
 */
using PokerEquity.Core.Cards;
using PokerEquity.Core.Equity;
using Xunit;

namespace PokerEquityLab.Tests;

public class EquityTests
{
    private static EquityRequest Request(string first, string second, string board = "", CalculationMode mode = CalculationMode.Auto) => new()
    {
        Players = [new PlayerSpec("A", PokerRange.Parse(first)), new PlayerSpec("B", PokerRange.Parse(second))],
        Board = EvaluationTests.Cards(board),
        Mode = mode,
        Seed = 1,
    };

    [Fact]
    public void ExactEnumerationCoversEveryRunout()
    {
        var result = EquityCalculator.Calculate(Request("AsAh", "KsKh", mode: CalculationMode.Exact));
        Assert.True(result.IsExact);
        // With four hole cards known preflop, 48 cards remain, so C(48, 5) = 1,712,304 boards are
        // enumerated.
        Assert.Equal(1_712_304, result.Samples);
        Assert.Equal(0.8264, result[0].Equity, 0.0005);
        Assert.Equal(0.1736, result[1].Equity, 0.0005);
        Assert.Equal(1, result.TotalEquity, 9);
        Assert.Equal(1, result[0].Win + result[0].Tie + result[0].Lose, 9);
    }

    [Fact]
    public void SeededMonteCarloRepeatsAndConverges()
    {
        var request = Request("AsAh", "KsKh", mode: CalculationMode.MonteCarlo) with { Iterations = 100_000 };
        var result = EquityCalculator.Calculate(request);
        Assert.False(result.IsExact);
        Assert.Equal(100_000, result.Samples);
        Assert.Equal(0.8264, result[0].Equity, 0.006);
        // Running the same request with the same seed must give the very same equity.
        Assert.Equal(result[0].Equity, EquityCalculator.Calculate(request)[0].Equity);
    }

    [Fact]
    public void MonteCarloMatchesExactWhenRangesShareCards()
    {
        var exact = EquityCalculator.Calculate(Request("QQ+", "AKs, 76s", "Kd7h2c", CalculationMode.Exact));
        // After the board, QQ+ keeps 15 combos and AKs, 76s keep 6. Of the 90 pairings, 15 share a
        // card; each of the other 75 has C(45, 2) = 990 turn-and-river runouts, and 75 × 990 =
        // 74,250.
        Assert.Equal(74_250, exact.Samples);
        Assert.Equal(0.6612, exact[0].Equity, 0.0005);

        var sampled = EquityCalculator.Calculate(
            Request("QQ+", "AKs, 76s", "Kd7h2c", CalculationMode.MonteCarlo) with { Iterations = 200_000 });
        Assert.Equal(exact[0].Equity, sampled[0].Equity, 0.005);
    }

    [Fact]
    public void AutoChoosesByMaxExactSamples()
    {
        var flop = Request("AsAh", "KsKh", "Qd7c2h");
        // Four hole cards and three board cards leave 45 cards, so C(45, 2) = 990. A limit of 989
        // makes Auto switch to sampling.
        Assert.Equal(990, EquityCalculator.EstimateExactSamples(flop));
        Assert.True(EquityCalculator.Calculate(flop).IsExact);
        Assert.False(EquityCalculator.Calculate(flop with { MaxExactSamples = 989 }).IsExact);
        // For ranges, the estimate multiplies the raw combo counts by C(49, 2) = 1176, the pairs
        // left after removing only the board. Cards shared between the hands and the board are not
        // taken off.
        Assert.Equal(6 * 12 * 1176, EquityCalculator.EstimateExactSamples(Request("AA", "KQo", "Qd7c2h")));
    }

    [Fact]
    public void TiesSplitTheEquity()
    {
        // Both hands play the straight on the board, so each gets half the pot.
        var result = EquityCalculator.Calculate(Request("2s2h", "3s3h", "AsKdQcJhTd"));
        Assert.Equal(0.5, result[0].Equity, 9);
        Assert.Equal(1, result[1].Tie, 9);
    }

    [Theory]
    [InlineData("AsAh", "", "", 1, "two players")]
    [InlineData("AsAh", "KsKh", "2c3c", 1, "0, 3, 4 or 5")]
    [InlineData("AsAh", "KsKh", "2c3c2c", 1, "more than once")]
    [InlineData("AsAh", "KsKh", "As5c6c", 1, "already used")]
    [InlineData("AsAh", "AKx", "", 1, "is empty")]
    [InlineData("AsAh", "KsKh", "", 0, "must be positive")]
    public void InvalidRequestsAreRefused(string first, string second, string board, int iterations, string message)
    {
        var players = new List<PlayerSpec> { new("A", PokerRange.Parse(first)) };
        if (second.Length > 0)
        {
            // TryParse leaves an empty range for bad text, and the calculator then refuses that
            // range.
            RangeParser.TryParse(second, out var range, out _);
            players.Add(new PlayerSpec("B", range));
        }

        var request = new EquityRequest { Players = players, Board = EvaluationTests.Cards(board), Iterations = iterations };
        var error = Assert.Throws<ArgumentException>(() => EquityCalculator.Calculate(request));
        Assert.Contains(message, error.Message);
    }

    [Fact]
    public void RangesBlockedByTheBoardGiveNoRunouts()
    {
        // Kc on the board blocks every combo in the range Kc, so no runout exists. This fails with
        // InvalidOperationException, not ArgumentException.
        var error = Assert.Throws<InvalidOperationException>(() => EquityCalculator.Calculate(Request("AsAd", "Kc", "Kc5c6c")));
        Assert.Contains("no playable runouts", error.Message);
    }
}
