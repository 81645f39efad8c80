using System.Numerics;
using PokerEquity.Core.Cards;

namespace PokerEquity.Core.Evaluation;

/// <summary>
/// Evaluates a poker hand of five to seven cards.
///
/// The score returned here is a single comparable integer. The category occupies the
/// high bits and up to five rank nibbles follow, so two scores compare directly:
/// a higher score is always a better hand, kickers included.
/// </summary>
public static class HandEvaluator
{
    public const int MinCards = 5;
    public const int MaxCards = 7;

    private const int RankBits = 31;

    /// <summary>
    /// The category sits at bit 20 and above, because the five rank nibbles fill bits 0-19.
    /// </summary>
    public static HandCategory GetCategory(int score) => (HandCategory)(score >> 20);

    /// <summary>
    /// Builds a comparable score.
    /// </summary>
    /// <param name="category">The category, dictating which ranks are meaningful.</param>
    /// <param name="ranks">
    /// Up to five ranks in priority order. For a pair this is the pair rank then the kickers.
    /// </param>
    public static int Score(HandCategory category, params ReadOnlySpan<int> ranks)
    {
        // Ranks beyond the fifth are ignored, and each rank is masked to four bits. Score(Pair,
        // 14, 13, 9, 5) puts the nibbles E, D, 9, 5 and 0 under the category. Missing kickers stay
        // zero.
        int score = (int)category << 20;
        int limit = Math.Min(ranks.Length, 5);
        for (int i = 0; i < limit; i++)
        {
            score |= (ranks[i] & 0xF) << (16 - i * 4);
        }

        return score;
    }

    /// <summary>
    /// Scores the best five-card hand among five to seven cards; a higher score is a better hand.
    /// </summary>
    public static int Evaluate(ReadOnlySpan<Card> cards)
    {
        if (cards.Length is < MinCards or > MaxCards)
        {
            throw new ArgumentException($"A hand must hold {MinCards} to {MaxCards} cards.", nameof(cards));
        }

        Span<int> rankCounts = stackalloc int[15];
        Span<uint> suitMasks = stackalloc uint[4];
        uint rankMask = 0;
        foreach (Card card in cards)
        {
            int rank = (int)card.Rank;
            rankCounts[rank]++;
            suitMasks[(int)card.Suit] |= 1u << rank;
            rankMask |= 1u << rank;
        }

        // Seven cards hold at most one suit five times, so the suit found here is the flush.
        uint flushMask = 0;
        foreach (uint suitMask in suitMasks)
        {
            if (BitOperations.PopCount(suitMask) >= 5)
            {
                flushMask = suitMask;
            }
        }

        Span<int> ranks = stackalloc int[5];
        int straightFlush = flushMask != 0 ? StraightHigh(flushMask) : 0;
        if (straightFlush != 0)
        {
            return Score(HandCategory.StraightFlush, straightFlush);
        }

        // The highest rank held four, three and two or more times, scanning down from the ace; a
        // second set of trips lands in pair, where it counts as the pair of a full house.
        int quads = 0, trips = 0, pair = 0, secondPair = 0;
        for (int rank = 14; rank >= 2; rank--)
        {
            int count = rankCounts[rank];
            if (count == 4 && quads == 0)
            {
                quads = rank;
            }
            else if (count == 3 && trips == 0)
            {
                trips = rank;
            }
            else if (count >= 2 && pair == 0)
            {
                pair = rank;
            }
            else if (count >= 2 && secondPair == 0)
            {
                secondPair = rank;
            }
        }

        if (quads != 0)
        {
            ranks[0] = quads;
            CollectKickers(rankCounts, ranks.Slice(1, 1), quads);
            return Score(HandCategory.FourOfAKind, ranks[..2]);
        }

        if (trips != 0 && pair != 0)
        {
            return Score(HandCategory.FullHouse, trips, pair);
        }

        if (flushMask != 0)
        {
            TakeTopRanks(flushMask, ranks);
            return Score(HandCategory.Flush, ranks);
        }

        int straight = StraightHigh(rankMask);
        if (straight != 0)
        {
            return Score(HandCategory.Straight, straight);
        }

        if (trips != 0)
        {
            ranks[0] = trips;
            CollectKickers(rankCounts, ranks.Slice(1, 2), trips);
            return Score(HandCategory.ThreeOfAKind, ranks[..3]);
        }

        if (secondPair != 0)
        {
            ranks[0] = pair;
            ranks[1] = secondPair;
            CollectKickers(rankCounts, ranks.Slice(2, 1), pair, secondPair);
            return Score(HandCategory.TwoPair, ranks[..3]);
        }

        if (pair != 0)
        {
            ranks[0] = pair;
            CollectKickers(rankCounts, ranks.Slice(1, 3), pair);
            return Score(HandCategory.Pair, ranks[..4]);
        }

        TakeTopRanks(rankMask, ranks);
        return Score(HandCategory.HighCard, ranks);
    }

    private static void CollectKickers(Span<int> rankCounts, Span<int> destination, params ReadOnlySpan<int> excluded)
    {
        int count = 0;
        // Fills the slots highest rank first and skips excluded ranks such as the pair rank. If
        // there are fewer distinct ranks than slots, the remaining slots are left unchanged.
        for (int rank = 14; rank >= 2 && count < destination.Length; rank--)
        {
            if (rankCounts[rank] != 0 && !Contains(excluded, rank))
            {
                destination[count++] = rank;
            }
        }
    }

    private static bool Contains(ReadOnlySpan<int> values, int value)
    {
        foreach (int candidate in values)
        {
            if (candidate == value)
            {
                return true;
            }
        }

        return false;
    }

    private static void TakeTopRanks(uint mask, Span<int> destination)
    {
        int count = 0;
        for (int rank = 14; rank >= 2 && count < destination.Length; rank--)
        {
            // Bit n of the mask stands for rank n, so ranks 2..14 use bits 2..14.
            if ((mask & (1 << rank)) != 0)
            {
                destination[count++] = rank;
            }
        }
    }

    private static int StraightHigh(uint rankMask)
    {
        // Add a low ace above two as well so the wheel (A-2-3-4-5) can be found.
        uint extended = rankMask | ((rankMask >> 14 & 1) << 1);
        // The search runs from the top down, so the highest straight wins. The wheel matches at
        // high 5 because bit 1 stands in for the ace. The method returns 0 when there is no
        // straight.
        for (int high = 14; high >= 5; high--)
        {
            uint window = 0x1Fu << (high - 4);
            if ((extended & window) == window)
            {
                return high;
            }
        }

        return 0;
    }
}
