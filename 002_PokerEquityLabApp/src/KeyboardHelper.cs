using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace PokerEquityLab.App;

/// <summary>
/// Closes the on-screen keyboard by taking keyboard focus off the text box that holds it.
/// </summary>
public static class KeyboardHelper
{
    public static void Hide()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        foreach (var window in desktop.Windows)
        {
            // Focusing the window itself moves focus off the text box without choosing another
            // control.
            if (window.FocusManager?.GetFocusedElement() is TextBox)
            {
                window.Focus();
            }
        }
    }
}
