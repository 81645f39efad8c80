using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Input;

namespace PokerEquityLab.App;

/// <summary>
/// Closes the on-screen keyboard by taking keyboard focus off the text box that holds it.
/// </summary>
public static class KeyboardHelper
{
    /// <summary>The text box that last took keyboard focus.</summary>
    private static TextBox? _textBox;

    /// <summary>
    /// Registered when the assembly loads, so a text box focused before the first Hide is known.
    /// </summary>
    [ModuleInitializer]
    internal static void TrackTextBoxes() =>
        InputElement.GotFocusEvent.AddClassHandler<TextBox>((textBox, _) => _textBox = textBox);

    public static void Hide()
    {
        // Focusing nothing takes focus off the text box without choosing another control.
        if (_textBox is { IsFocused: true } textBox)
        {
            TopLevel.GetTopLevel(textBox)?.FocusManager?.Focus(null);
        }
    }
}
