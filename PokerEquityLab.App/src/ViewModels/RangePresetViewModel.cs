/*
 * Copies a preset's name, text and group for display, and wraps the supplied action in a
 * RelayCommand; the caller's action decides what applying the preset does.
 */
using PokerEquity.Core.Ranges;
using PokerEquityLab.App.Mvvm;

namespace PokerEquityLab.App.ViewModels;

public sealed class RangePresetViewModel
{
    public RangePresetViewModel(RangePreset preset, Action apply)
    {
        Name = preset.Name;
        Text = preset.Text;
        Group = preset.Group;
        ApplyCommand = new RelayCommand(apply);
    }

    public string Name { get; }
    public string Text { get; }
    public string Group { get; }
    public RelayCommand ApplyCommand { get; }
}
