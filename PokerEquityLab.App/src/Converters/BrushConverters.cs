/*
 * Avalonia one-way converters that turn a cell weight, an equity fraction or a suit into a brush
 * for binding. The weight and equity converters clamp a double to 0–1, count any other input as 0,
 * and blend RGB channels linearly with rounding. The text converter chooses a text colour that
 * contrasts with the weight fill. Every ConvertBack throws NotSupportedException, so none of these
 * can serve a two-way binding.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using PokerEquity.Core.Cards;

namespace PokerEquityLab.App.Converters;

public sealed class WeightToBrushConverter : IValueConverter
{
    private static readonly Color Empty = Color.Parse("#FF1A222C");
    private static readonly Color Full = Color.Parse("#FF2FB573");

    /// <summary>
    /// A weight gives the blend from Empty to Full, clamped to 0 to 1; a value that is not a
    /// double counts as 0.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Clamping here keeps the blend factor in 0–1, so each channel stays between its Empty and
        // Full values and the byte cast in Blend cannot wrap. Weight 0 gives Empty, 1 gives Full,
        // and 0.5 gives each channel's rounded midpoint.
        var weight = Math.Clamp(value is double d ? d : 0d, 0d, 1d);
        return new SolidColorBrush(Color.FromRgb(
            Blend(Empty.R, Full.R, weight), Blend(Empty.G, Full.G, weight), Blend(Empty.B, Full.B, weight)));
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();

    /// <summary>
    /// The bytes widen to int, so a negative difference (to smaller than from) still interpolates
    /// correctly before rounding.
    /// </summary>
    private static byte Blend(byte from, byte to, double factor)
        => (byte)Math.Round(from + (to - from) * factor);
}

/// <summary>
/// Text brush for a cell filled by <see cref="WeightToBrushConverter"/>: light text on the dark
/// empty fill, dark text once the green fill is strong enough.
/// </summary>
public sealed class WeightToTextBrushConverter : IValueConverter
{
    private static readonly IBrush Light = new SolidColorBrush(Color.Parse("#FFE6EDF3"));
    private static readonly IBrush Dark = new SolidColorBrush(Color.Parse("#FF07130C"));

    /// <summary>
    /// At 0.6 the switch to dark text matches the point where the green fill becomes bright. A
    /// non-double gets Light text, which fits the weight converter treating it as 0 and drawing the
    /// dark empty fill.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is double weight && weight >= 0.6 ? Dark : Light;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

public sealed class SuitToBrushConverter : IValueConverter
{
    private static readonly IBrush Spades = new SolidColorBrush(Color.Parse("#FF11161D"));
    private static readonly IBrush Hearts = new SolidColorBrush(Color.Parse("#FFD62F36"));
    private static readonly IBrush Diamonds = new SolidColorBrush(Color.Parse("#FF2360C4"));
    private static readonly IBrush Clubs = new SolidColorBrush(Color.Parse("#FF12874C"));
    private static readonly IBrush Unknown = new SolidColorBrush(Color.Parse("#FF8B9AAB"));

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null and non-Suit values get Unknown, and so does any Suit value outside the four named
        // arms.
        return value is Suit suit
            ? suit switch
            {
                Suit.Spades => Spades,
                Suit.Hearts => Hearts,
                Suit.Diamonds => Diamonds,
                Suit.Clubs => Clubs,
                _ => Unknown,
            }
            : Unknown;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

public sealed class EquityToBrushConverter : IValueConverter
{
    private static readonly Color Low = Color.Parse("#FFE0574F");
    private static readonly Color Amber = Color.Parse("#FFE0B03C");
    private static readonly Color High = Color.Parse("#FF35C177");

    private const double RedUntil = 0.30;
    private const double AmberAt = 0.50;
    private const double GreenFrom = 0.70;

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var equity = Math.Clamp(value is double d ? d : 0d, 0d, 1d);
        // The scale is piecewise: solid Low up to 0.30, Low to Amber across 0.30–0.50, Amber to
        // High across 0.50–0.70, then solid High. For example, 0.40 gives factor (0.40 − 0.30) /
        // 0.20 = 0.5, halfway between Low and Amber.
        var color = equity <= RedUntil
            ? Low
            : equity <= AmberAt
                ? Blend(Low, Amber, (equity - RedUntil) / (AmberAt - RedUntil))
                : equity <= GreenFrom
                    ? Blend(Amber, High, (equity - AmberAt) / (GreenFrom - AmberAt))
                    : High;
        return new SolidColorBrush(color);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();

    /// <summary>
    /// Alpha is fixed at 255, so the blended colour is always opaque.
    /// </summary>
    private static Color Blend(Color from, Color to, double factor)
        => Color.FromArgb(255, Mix(from.R, to.R, factor), Mix(from.G, to.G, factor), Mix(from.B, to.B, factor));

    private static byte Mix(byte from, byte to, double factor)
        => (byte)Math.Round(from + (to - from) * factor);
}
