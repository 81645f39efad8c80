/*
 * Turns a hand score into text: it reads the category with HandEvaluator.GetCategory and the first
 * two rank nibbles of the score, then picks a phrase by category.
 */
using PokerEquity.Core.Cards;

namespace PokerEquity.Core.Evaluation;

/// <summary>Turns a hand score into a readable description such as "Full house, aces over kings".</summary>
public static class HandDescription
{
    public static string Describe(int score)
    {
        HandCategory category = HandEvaluator.GetCategory(score);
        // Index 0 reads bits 16 to 19 and index 1 reads bits 12 to 15, matching the layout
        // HandEvaluator.Score writes; a full house of aces over kings gives 14 and 13.
        int high = RankAt(score, 0);
        int second = RankAt(score, 1);

        return category switch
        {
            HandCategory.StraightFlush when high == 14 => "Royal flush",
            HandCategory.StraightFlush => $"Straight flush, {Symbol(high)} high",
            HandCategory.FourOfAKind => $"Four of a kind, {Plural(high)}",
            HandCategory.FullHouse => $"Full house, {Plural(high)} over {Plural(second)}",
            HandCategory.Flush => $"Flush, {Symbol(high)} high",
            HandCategory.Straight => $"Straight, {Symbol(high)} high",
            HandCategory.ThreeOfAKind => $"Three of a kind, {Plural(high)}",
            HandCategory.TwoPair => $"Two pair, {Plural(high)} and {Plural(second)}",
            HandCategory.Pair => $"Pair of {Plural(high)}",
            _ => $"High card {Symbol(high)}",
        };
    }

    /// <summary>
    /// Ranks outside 2 to 14 give an empty string rather than throwing.
    /// </summary>
    public static string Symbol(int rank) =>
        rank is >= 2 and <= 14 ? CardText.RankChar((Rank)rank).ToString() : string.Empty;

    public static string Plural(int rank) => rank switch
    {
        2 => "twos", 3 => "threes", 4 => "fours", 5 => "fives", 6 => "sixes",
        7 => "sevens", 8 => "eights", 9 => "nines", 10 => "tens",
        11 => "jacks", 12 => "queens", 13 => "kings", 14 => "aces",
        _ => string.Empty,
    };

    private static int RankAt(int score, int index) => (score >> (16 - index * 4)) & 0xF;
}
