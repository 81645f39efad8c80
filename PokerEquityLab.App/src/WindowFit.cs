/*
 * Shrinks a window's client size so the whole window fits the work area, and centres it there. It
 * returns false when the inputs are unusable or the window already fits. Client sizes are in
 * scaled units, while the chrome, work area and position are in pixels, converted with the scaling
 * factor.
 */
using System;

using Avalonia;

namespace PokerEquityLab.App;

public readonly record struct WindowPlacement(Size ClientSize, PixelPoint Position);

public static class WindowFit
{
    public const double MinClientWidth = 320;
    public const double MinClientHeight = 240;

    public static bool TryFit(Size clientSize, PixelSize chrome, PixelRect workArea, double scaling, out WindowPlacement placement)
    {
        placement = default;
        if (scaling <= 0 || workArea.Width <= 0 || workArea.Height <= 0)
        {
            return false;
        }

        // For example, a 1920-pixel work area, 16 pixels of chrome and scaling 1.5 give (1920 -
        // 16) / 1.5 ≈ 1269.3 units. The result is never below the minimum.
        var maxWidth = Math.Max(MinClientWidth, (workArea.Width - chrome.Width) / scaling);
        var maxHeight = Math.Max(MinClientHeight, (workArea.Height - chrome.Height) / scaling);
        if (clientSize.Width <= maxWidth && clientSize.Height <= maxHeight)
        {
            // Nothing to change here, and the placement stays default.
            return false;
        }

        var width = Math.Min(clientSize.Width, maxWidth);
        var height = Math.Min(clientSize.Height, maxHeight);
        // Outer pixel size is the rounded scaled client plus the chrome.
        var outer = new PixelSize(
            (int)Math.Round(width * scaling) + chrome.Width,
            (int)Math.Round(height * scaling) + chrome.Height);
        placement = new WindowPlacement(
            new Size(width, height),
            new PixelPoint(
                workArea.X + Math.Max(0, (workArea.Width - outer.Width) / 2),
                workArea.Y + Math.Max(0, (workArea.Height - outer.Height) / 2)));
        return true;
    }
}
