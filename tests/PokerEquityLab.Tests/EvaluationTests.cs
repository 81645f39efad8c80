/*
 * Checks HandEvaluator scores, categories and descriptions for five to seven cards, and
 * HandStrength's text and its equity against random hands. A higher score means a stronger hand,
 * so each comparison is a plain integer test.
 */
using PokerEquity.Core.Cards;
using PokerEquity.Core.Equity;
using PokerEquity.Core.Evaluation;
using Xunit;

namespace PokerEquityLab.Tests;

public class EvaluationTests
{
    /// <summary>
    /// Splits the text into two-character card names; an empty string gives no cards.
    /// </summary>
    internal static Card[] Cards(string text) =>
        text.Chunk(2).Select(pair => Card.Parse(new string(pair))).ToArray();

    private static int Score(string text) => HandEvaluator.Evaluate(Cards(text));

    /// <summary>
    /// The cases include the wheel, where the ace plays low, two sets that make a full house from
    /// the higher set, and six suited cards, of which the best five are kept.
    /// </summary>
    [Theory]
    [InlineData("AsKsQsJsTs2d3c", HandCategory.StraightFlush, "Royal flush")]
    [InlineData("5d4d3d2dAd9d9c", HandCategory.StraightFlush, "Straight flush, 5 high")]
    [InlineData("KsKhKdKcQsQd2c", HandCategory.FourOfAKind, "Four of a kind, kings")]
    [InlineData("7s7h7dAcAs2c2d", HandCategory.FullHouse, "Full house, sevens over aces")]
    [InlineData("7s7h7d9c9s9d2c", HandCategory.FullHouse, "Full house, nines over sevens")]
    [InlineData("AhJh8h4h2h3h9d", HandCategory.Flush, "Flush, A high")]
    [InlineData("Ah2d3c4s5h9d", HandCategory.Straight, "Straight, 5 high")]
    [InlineData("9h8d7c6sTh2d2c", HandCategory.Straight, "Straight, T high")]
    [InlineData("QsQhQd9c4s", HandCategory.ThreeOfAKind, "Three of a kind, queens")]
    [InlineData("JsJh4d4c2s2dAc", HandCategory.TwoPair, "Two pair, jacks and fours")]
    [InlineData("TsTh8d4c2s", HandCategory.Pair, "Pair of tens")]
    [InlineData("Ks9h7d4c2s", HandCategory.HighCard, "High card K")]
    public void EveryCategoryIsScoredAndDescribed(string cards, HandCategory category, string description)
    {
        var score = Score(cards);
        Assert.Equal(category, HandEvaluator.GetCategory(score));
        Assert.Equal(description, HandDescription.Describe(score));
    }

    /// <summary>
    /// With three pairs only the top two count, and the kicker decides, so A beats K. A 6-high
    /// straight beats the wheel, and a six-card straight beats a pair of aces because the category
    /// outranks any kicker.
    /// </summary>
    [Theory]
    [InlineData("AsAhKd9c8s", "AsAhKd9c7s")]
    [InlineData("KsKhKdKc9s", "KsKhKdKc8s")]
    [InlineData("JsJh4d4cAs2d2c", "JsJh4d4cKs2d2c")]
    [InlineData("QsQhQd9c4s", "QsQhQd8c7s")]
    [InlineData("AhJh8h4h3h", "AhJh8h4h2h")]
    [InlineData("6d5c4s3h2d", "5d4c3s2hAd")]
    [InlineData("2s3h4d5c6s8d", "AsAh9d8c6s")]
    [InlineData("AhKd9s7c5h", "AhKd9s7c4h")]
    public void KickersAndCategoriesDecide(string better, string worse)
    {
        Assert.True(Score(better) > Score(worse));
    }

    [Fact]
    public void EvaluateTakesFiveToSevenCards()
    {
        Assert.Throws<ArgumentException>(() => HandEvaluator.Evaluate(Cards("AsKsQsJs")));
        Assert.Throws<ArgumentException>(() => HandEvaluator.Evaluate(Cards("AsKsQsJsTs9s8s7s")));
        // The order of the cards does not change the score.
        Assert.Equal(Score("AsKdQh2c3c"), Score("3c2cQhKdAs"));
    }

    [Fact]
    public void HandStrengthDescribesAndRatesAHand()
    {
        var aces = Combo.Parse("AsAh");
        // With no board the combo's own text is shown; with a board, its best made hand is
        // described.
        Assert.Equal("AsAh", HandStrength.Describe(aces, []));
        Assert.Equal("Full house, aces over kings", HandStrength.Describe(aces, Cards("AdKsKh")));

        // Seed 3 makes the sampled result repeatable, and aces against one random hand must land
        // between 0.83 and 0.87.
        var result = HandStrength.VsRandom(aces, [], opponents: 1, iterations: 40_000, seed: 3);
        Assert.False(result.IsExact);
        Assert.InRange(result[0].Equity, 0.83, 0.87);
        Assert.Throws<ArgumentOutOfRangeException>(() => HandStrength.VsRandom(aces, [], opponents: 0));
    }
}
