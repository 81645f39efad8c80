/*
 * Checks how cards, combos and ranges are parsed from text, their weights and errors, and how
 * combos, hand classes and the 169 matrix cells map to each other. Each test builds its own input
 * with Parse or TryParse, so no test relies on another's state.
 */
using PokerEquity.Core.Cards;
using Xunit;

namespace PokerEquityLab.Tests;

public class CardsTests
{
    [Fact]
    public void CardAndComboTextRoundTrip()
    {
        var card = Card.Parse(" aS ");
        // Parsing trims spaces and ignores letter case, and the ace of spades carries id 51.
        Assert.Equal((Rank.Ace, Suit.Spades, 51), (card.Rank, card.Suit, (int)card.Id));
        Assert.Equal("Td", Card.Create(Rank.Ten, Suit.Diamonds).ToString());
        Assert.False(Card.TryParse("1x", out _));
        Assert.Throws<FormatException>(() => Card.Parse("Ax"));

        // A combo is equal whichever order its cards come in, and it prints in one fixed order.
        // All combos give 52 × 51 / 2 = 1326 distinct values.
        Assert.Equal(Combo.Parse("AsKh"), Combo.Parse("KhAs"));
        Assert.Equal("AsKh", Combo.Parse("KhAs").ToString());
        Assert.False(Combo.TryParse("AsAs", out _));
        Assert.Equal(Deck.ComboCount, Combo.AllCombos().Distinct().Count());
    }

    /// <summary>
    /// A pair has 6 combos, a suited class 4 and an offsuit class 12. So TT+ is 5 × 6 = 30, T9s-65s
    /// is 5 × 4 = 20, AK is 4 + 12 = 16, and Ah pairs with 51 other cards. Semicolons and newlines
    /// separate entries as commas do.
    /// </summary>
    [Theory]
    [InlineData("AA", 6)]
    [InlineData("TT+", 30)]
    [InlineData("KJs+", 8)]
    [InlineData("55-22", 24)]
    [InlineData("T9s-65s", 20)]
    [InlineData("A2s-A5s", 16)]
    [InlineData("AK", 16)]
    [InlineData("QcJc", 1)]
    [InlineData("Ah", 51)]
    [InlineData("random", 1326)]
    [InlineData("AA;KK\nQQ", 18)]
    public void RangeNotationsGiveTheirCombos(string text, int combos)
    {
        Assert.Equal(combos, PokerRange.Parse(text).ComboCount);
    }

    [Fact]
    public void RangeWeightsAndPercentages()
    {
        // A weight above 1, such as 25, reads as a percentage. A combo listed twice sums its
        // weights, so 0.5 + 0.5 gives 1.0.
        Assert.Equal(0.5, PokerRange.Parse("AKs:0.5").WeightOf(Combo.Parse("AhKh")));
        Assert.Equal(0.25, PokerRange.Parse("AKs:25").WeightOf(Combo.Parse("AhKh")));
        Assert.Equal(1.0, PokerRange.Parse("AsKs:0.5, AsKs:0.5").WeightOf(Combo.Parse("AsKs")));
        Assert.Equal(0, PokerRange.Parse("AKo").WeightOf(Combo.Parse("AhKh")));
    }

    [Theory]
    [InlineData("AA, AKx", "AKx")]
    [InlineData("AKs:abc", "AKs:abc")]
    [InlineData("AKs:150", "AKs:150")]
    [InlineData("AAs", "AAs")]
    [InlineData("AK-22", "AK-22")]
    [InlineData("T9s-64s", "T9s-64s")]
    [InlineData("AKs-QJo", "AKs-QJo")]
    [InlineData(":0.5", ":0.5")]
    [InlineData("AKs:NaN", "AKs:NaN")]
    public void BadRangeTextNamesItsToken(string text, string token)
    {
        // TryParse must fail with an empty range and the same message that the exception carries,
        // and Token must name the exact bad piece of text.
        var error = Assert.Throws<RangeFormatException>(() => PokerRange.Parse(text));
        Assert.Equal(token, error.Token);
        Assert.False(RangeParser.TryParse(text, out var range, out var message));
        Assert.True(range.IsEmpty);
        Assert.Equal(error.Message, message);
    }

    [Theory]
    [InlineData("AsKs")]
    [InlineData("AKs")]
    [InlineData("AKs:0.5, AsKd, QQ")]
    [InlineData("AhKh, AdKd, AcKc, AsKs:0.5")]
    [InlineData("AA, AA, AKs:0.001")]
    public void RangeTextParsesBackToTheSameCombos(string text)
    {
        var range = PokerRange.Parse(text);
        var again = PokerRange.Parse(range.ToString());
        Assert.Equal(range.Combos, again.Combos);
    }

    [Fact]
    public void RangeTextNamesWholePatterns()
    {
        Assert.Equal("AsKs", PokerRange.Parse("AsKs").ToString());
        Assert.Equal("AKs:0.5", PokerRange.Parse("AKs:0.5").ToString());
    }

    [Fact]
    public void MatrixWeightsAverageEachCell()
    {
        // Index 0 is AA, 1 is AKs and 13 is AKo. AKs has four combos at 0.5, so its cell is 0.5,
        // and AsKd alone among the 12 AKo combos gives 1/12.
        var weights = RangeParser.ToMatrixWeights(PokerRange.Parse("AA, AA, AKs:0.5, AsKd"));
        Assert.Equal(1, weights[0]);
        Assert.Equal(0.5, weights[1]);
        Assert.Equal(1d / 12, weights[13], 9);
        Assert.Equal(3, weights.Count(weight => weight > 0));
    }

    [Fact]
    public void OneHandClassIsOneValue()
    {
        Assert.Equal(HandPattern.FromMatrixIndex(0), HandPattern.FromCombo(Combo.Parse("AsAh")));
        Assert.Equal("AKs", HandPattern.FromMatrixIndex(1).ToString());
        Assert.Equal("AKo", HandPattern.FromMatrixIndex(13).ToString());
        // Each cell index, its pattern and every combo in that pattern must map back to one
        // another.
        for (var index = 0; index < HandPattern.MatrixCellCount; index++)
        {
            var pattern = HandPattern.FromMatrixIndex(index);
            Assert.Equal(index, pattern.MatrixIndex);
            Assert.All(pattern.Combos(), combo => Assert.Equal(pattern, combo.ToPattern()));
            Assert.Equal(pattern.ComboCount, pattern.Combos().Count());
        }
    }
}
