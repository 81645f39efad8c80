namespace PokerEquity.Core.Ranges;

/// <summary>A named range definition shown in the player's drop-down list.</summary>
public sealed record RangePreset(string Name, string Text, string Group);

/// <summary>
/// Ready-made ranges. They are plain range text, so any of them can be customised
/// further and the type-ahead highlighting still works.
/// </summary>
public static class RangePresets
{
    /// <summary>
    /// Each entry is plain range text written in the same syntax a user types, so it can be edited
    /// afterwards; Group sorts the entries into headings in the drop-down list.
    /// </summary>
    public static IReadOnlyList<RangePreset> All { get; } =
    [
        new("Random hand", "*", "General"),
        new("Top 5%", "99+, AQs+, AQo+", "Ranges"),
        new("Top 12%", "77+, A9s+, KTs+, QTs+, JTs, ATo+, KQo", "Ranges"),
        new("Top 20%", "55+, A2s+, K8s+, Q9s+, J9s+, T9s, 98s, A8o+, KTo+, QTo+, JTo", "Ranges"),
        new("Top 30%", "22+, A2s+, K7s+, Q8s+, J8s+, T8s+, 98s, 87s, A7o+, K9o+, Q9o+, J9o+, T9o", "Ranges"),
        new("Pair", "22+", "Hands"),
        new("Small pair", "22-66", "Hands"),
        new("Medium pair", "77-JJ", "Hands"),
        new("Big pair", "QQ+", "Hands"),
        new("Suited ace", "A2s+", "Hands"),
        new("Broadway", "ATs+, KTs+, QTs+, JTs, ATo+, KTo+, QTo+, JTo", "Hands"),
        new("Suited connector", "T9s-54s", "Hands"),
        new("Suited gapper", "J9s-64s", "Hands"),
        new("Suited broadway", "ATs+, KTs+, QTs+, JTs", "Hands"),
        new("Any two suited", "A2s+, K2s+, Q2s+, J2s+, T2s+, 92s+, 82s+, 72s+, 62s+, 52s+, 42s+, 32s", "Hands"),
    ];
}
