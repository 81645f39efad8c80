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
