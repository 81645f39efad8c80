/*
 * Turns range text into a flat list of weighted combos. ParseCombos splits the text into tokens,
 * and ParseToken strips an optional ":weight" from each one. It then tries, in order, a random
 * keyword, a concrete combo, a single card, and finally a rank expression. Rank expressions go
 * through AddExpression into the plus or dash handlers, and every path appends to one shared
 * output list, which keeps duplicate combos. ToMatrixWeights works the other way, folding a
 * finished range back into per-cell fractions.
 */
using System.Globalization;

namespace PokerEquity.Core.Cards;

/// <summary>
/// Parses range expressions in the notation popularized by equity
/// calculators, such as <c>AA, KK, KJs+, T9s-65s, QcJc, 87s:0.5</c>.
/// A bare card such as <c>Ah</c> contributes every combo that contains it.
/// </summary>
public static class RangeParser
{
    /// <summary>
    /// IsRandom compares these without regard to case, and any of them selects every combo at the
    /// token's weight.
    /// </summary>
    private static readonly string[] RandomKeywords = ["random", "any", "all", "rand"];

    /// <summary>Largest number of comma separated tokens accepted.</summary>
    public const int MaxTokens = 4096;

    /// <summary>Builds a range from an expression, throwing if malformed.</summary>
    public static PokerRange Parse(string text) => new(ParseCombos(text));

    /// <summary>Builds a range from an expression without throwing.</summary>
    public static bool TryParse(string text, out PokerRange range, out string? error)
    {
        try
        {
            // A null text becomes empty here, so it parses to a range with no combos instead of
            // reaching the null check in ParseCombos.
            range = Parse(text ?? string.Empty);
            error = null;
            return true;
        }
        catch (FormatException problem)
        {
            // Only FormatException is caught, so other exception types still propagate to the
            // caller.
            range = PokerRange.Empty;
            error = problem.Message;
            return false;
        }
    }

    /// <summary>Parses an expression into its weighted combo members.</summary>
    public static IReadOnlyList<WeightedCombo> ParseCombos(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        var members = new List<WeightedCombo>();
        // Tokens are handled in input order and each appends to the same list, so listing a hand
        // twice yields its combos twice.
        foreach (var token in SplitTokens(text))
        {
            ParseToken(token, members);
        }

        return members;
    }

    /// <summary>
    /// Collapses a range onto the 13x13 display matrix as per hand weights
    /// between 0 and 1, where 1 means every combo of that category is
    /// included.
    /// </summary>
    public static double[] ToMatrixWeights(PokerRange range)
    {
        ArgumentNullException.ThrowIfNull(range);
        var weights = new double[HandPattern.MatrixCellCount];
        foreach (var member in range.Combos)
        {
            // Weights are summed per matrix cell first, so several tokens that hit the same
            // category all add to one cell.
            weights[member.Combo.ToPattern().MatrixIndex] += member.Weight;
        }

        for (var index = 0; index < weights.Length; index++)
        {
            if (weights[index] > 0)
            {
                // The sum is divided by the cell's combo count and capped at 1. For example,
                // AKs:0.5 adds four suited combos at 0.5, giving 2, then 2 / 4 gives 0.5.
                // Duplicates that push a cell above full weight are capped at 1, and empty cells
                // are skipped.
                weights[index] = Math.Min(1, weights[index] / HandPattern.FromMatrixIndex(index).ComboCount);
            }
        }

        return weights;
    }

    private static IEnumerable<string> SplitTokens(string text)
    {
        // Commas, semicolons, tabs and line breaks all separate tokens, and each entry is trimmed.
        var tokens = text.Split([',', ';', '\r', '\n', '\t'], StringSplitOptions.TrimEntries);
        // The limit counts raw entries, including empty ones, before they are filtered out.
        if (tokens.Length > MaxTokens)
        {
            throw new RangeFormatException($"A range can contain at most {MaxTokens} tokens.", text);
        }

        // Empty entries are dropped, so repeated or trailing separators are accepted.
        return tokens.Where(token => token.Length > 0);
    }

    private static void ParseToken(string token, List<WeightedCombo> output)
    {
        var body = token;
        var weight = 1.0;
        // The last colon splits the hand from its weight.
        var colon = token.LastIndexOf(':');
        if (colon >= 0)
        {
            body = token[..colon].Trim();
            var weightText = token[(colon + 1)..].Trim();
            // The invariant culture makes "0.5" parse the same under any locale. Negative and NaN
            // weights are rejected.
            if (!double.TryParse(
                    weightText, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
                || parsed < 0
                || double.IsNaN(parsed))
            {
                throw new RangeFormatException($"'{weightText}' is not a valid weight for '{token}'.", token);
            }

            if (parsed > 100)
            {
                throw new RangeFormatException($"Weight of '{token}' must be at most 1 or at most 100 percent.", token);
            }

            // Values above 1 and up to 100 are read as percentages, so 50 becomes 0.5. A value of
            // exactly 1 still means full weight.
            weight = parsed > 1 ? parsed / 100 : parsed;
        }

        // This rejects tokens such as "AA:" or ":0.5", which have a weight but no hand.
        if (body.Length == 0)
        {
            throw new RangeFormatException($"'{token}' does not describe a hand.", token);
        }

        if (IsRandom(body))
        {
            foreach (var combo in Combo.AllCombos())
            {
                output.Add(new WeightedCombo(combo, weight));
            }

            return;
        }

        // Order matters here: anything Combo.TryParse accepts never reaches card or expression
        // parsing.
        if (Combo.TryParse(body, out var concrete))
        {
            output.Add(new WeightedCombo(concrete, weight));
            return;
        }

        if (Card.TryParse(body, out var card))
        {
            // Every combo whose mask shares a bit with this card's mask is added, which means
            // every combo holding that card.
            var mask = card.Mask;
            foreach (var combo in Combo.AllCombos())
            {
                if ((combo.Mask & mask) != 0)
                {
                    output.Add(new WeightedCombo(combo, weight));
                }
            }

            return;
        }

        AddExpression(body, weight, token, output);
    }

    private static bool IsRandom(string body) =>
        body == "*"
        || string.Equals(body, "100%", StringComparison.Ordinal)
        || RandomKeywords.Any(keyword => string.Equals(body, keyword, StringComparison.OrdinalIgnoreCase));

    private static void AddExpression(string body, double weight, string token, List<WeightedCombo> output)
    {
        // The first two characters must both be ranks. Their order does not matter, because high
        // and low are sorted below, so "KA" reads as "AK".
        if (body.Length < 2
            || !CardText.TryParseRank(body[0], out var first)
            || !CardText.TryParseRank(body[1], out var second))
        {
            throw new RangeFormatException($"'{token}' is not a valid hand or range expression.", token);
        }

        var index = 2;
        bool? suited = null;
        // The s or o marker may be upper or lower case. Without one, suited stays null and
        // AddPattern later adds both the suited and the offsuit forms.
        if (index < body.Length && char.ToLowerInvariant(body[index]) is 'o' or 's')
        {
            suited = char.ToLowerInvariant(body[index]) == 's';
            index++;
        }

        if (first == second && suited is not null)
        {
            throw new RangeFormatException($"'{token}' is a pair, so it cannot be described as suited or offsuit.", token);
        }

        var high = first >= second ? first : second;
        var low = first >= second ? second : first;

        if (index == body.Length)
        {
            AddPattern(output, high, low, suited, weight);
            return;
        }

        var suffix = body[index..];
        // Only a bare "+" or a suffix starting with "-" is accepted after the hand. Anything else
        // falls through to the throw.
        if (suffix == "+")
        {
            AddPlusExpression(output, high, low, suited, weight);
            return;
        }

        if (suffix[0] == '-')
        {
            AddDashExpression(output, high, low, suited, weight, token, suffix[1..]);
            return;
        }

        throw new RangeFormatException($"'{token}' has an unexpected suffix '{suffix}'.", token);
    }

    private static void AddPlusExpression(
        List<WeightedCombo> output, Rank high, Rank low, bool? suited, double weight)
    {
        if (high == low)
        {
            // For pairs, "TT+" walks the rank upward from ten to ace, adding each pair.
            for (var rank = high; rank <= Rank.Ace; rank++)
            {
                AddPattern(output, rank, rank, null, weight);
            }

            return;
        }

        // For non-pairs, the top card stays fixed and the kicker climbs to just below it. For
        // example, "KJs+" adds KJs and KQs.
        for (var kicker = low; kicker < high; kicker++)
        {
            AddPattern(output, high, kicker, suited, weight);
        }
    }

    private static void AddDashExpression(
        List<WeightedCombo> output, Rank high, Rank low, bool? suited, double weight, string token, string upperText)
    {
        if (upperText.Length < 2
            || !CardText.TryParseRank(upperText[0], out var boundHigh)
            || !CardText.TryParseRank(upperText[1], out var boundLow))
        {
            throw new RangeFormatException($"'{token}' does not describe a valid range.", token);
        }

        var index = 2;
        // The upper bound inherits the first hand's suitedness unless it names its own. So
        // "T9-65s" is all suited, while "T9s-65o" throws.
        var upperSuited = suited;
        if (index < upperText.Length && char.ToLowerInvariant(upperText[index]) is 'o' or 's')
        {
            upperSuited = char.ToLowerInvariant(upperText[index]) == 's';
            index++;
            if (suited is not null && upperSuited != suited)
            {
                throw new RangeFormatException($"'{token}' mixes suited and offsuit hands.", token);
            }
        }

        if (index != upperText.Length)
        {
            throw new RangeFormatException($"'{token}' has an unexpected suffix '{upperText[index..]}'.", token);
        }

        var upperHigh = boundHigh >= boundLow ? boundHigh : boundLow;
        var upperLow = boundHigh >= boundLow ? boundLow : boundHigh;
        var isPair = boundHigh == boundLow;
        // Both ends must be pairs, or both non-pairs.
        if ((high == low) != isPair)
        {
            throw new RangeFormatException($"'{token}' mixes pairs and non pairs.", token);
        }

        if (high == low)
        {
            // Pair bounds may be written in either order, so "55-22" adds the same four pairs as
            // "22-55".
            var lowPair = high < upperHigh ? high : upperHigh;
            var highPair = high > upperHigh ? high : upperHigh;
            for (var rank = lowPair; rank <= highPair; rank++)
            {
                AddPattern(output, rank, rank, null, weight);
            }

            return;
        }

        var firstGap = high - low;
        // When both ends share the top card, this is a kicker run, such as "A2s-A5s" adding A2s
        // through A5s. Its ends may also come in either order.
        if (high == upperHigh)
        {
            var lowRank = low < upperLow ? low : upperLow;
            var highRank = low > upperLow ? low : upperLow;
            for (var kicker = lowRank; kicker <= highRank; kicker++)
            {
                AddPattern(output, high, kicker, upperSuited, weight);
            }

            return;
        }

        // Otherwise, both ends must have the same distance between their ranks, such as T9s-65s,
        // which both have a gap of 1.
        if (firstGap != upperHigh - upperLow)
        {
            throw new RangeFormatException($"'{token}' must connect hands with the same gap.", token);
        }

        // The loop steps from the first hand toward the upper bound in either direction. For
        // example, T9s-65s adds T9s, 98s, 87s, 76s and 65s, then stops when the top rank equals
        // the upper bound's top rank.
        var direction = high < upperHigh ? 1 : -1;
        for (var value = (int)high; ; value += direction)
        {
            var lower = value - firstGap;
            if (lower < (int)Rank.Two || value > (int)Rank.Ace)
            {
                throw new RangeFormatException($"'{token}' runs outside the rank range 2..A.", token);
            }

            AddPattern(output, (Rank)value, (Rank)lower, upperSuited, weight);
            if (value == (int)upperHigh)
            {
                break;
            }
        }
    }

    private static void AddPattern(List<WeightedCombo> output, Rank high, Rank low, bool? suited, double weight)
    {
        // A pair ignores any suitedness, since its combos can never share a suit.
        if (high == low)
        {
            AddCombos(output, HandPattern.Pair(high), weight);
            return;
        }

        if (suited is null)
        {
            AddCombos(output, HandPattern.Create(high, low, true), weight);
            AddCombos(output, HandPattern.Create(high, low, false), weight);
            return;
        }

        AddCombos(output, HandPattern.Create(high, low, suited.Value), weight);
    }

    private static void AddCombos(List<WeightedCombo> output, HandPattern pattern, double weight)
    {
        // Every combo of the pattern is added with the same weight.
        foreach (var combo in pattern.Combos())
        {
            output.Add(new WeightedCombo(combo, weight));
        }
    }
}
